/*
 * Fills shapes on a target bitmap with solid colours, gradient brushes, image brushes, hatch
 * brushes and regions, applying a transform, a clip rectangle or clip region, an optional
 * background bitmap, a grayscale transparency mask and an updated-pixel mask. The properties only
 * store settings in fields, and the Bitmap must be set before the masks, the background bitmap or
 * ClipRect, because their setters compare against it. A fill without a clip region flattens each
 * figure through the transform, merges the figures' device bounds, widens them by PixelEdgeMargin
 * and clamps them to the clip bounds. The resulting rows go to the workers c or d in one call, or
 * split into four bands on separate tasks. With a clip region set, the shape is first intersected
 * with a clone of that region and handed to DrawImage, FillWithGradient, FillRectangleWithBrush or
 * the hatch helpers.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Localization;
using GrapeCity.Documents.Jpeg2000;
using System;
using System.Drawing;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
	/// Allows drawing shapes and lines, or filling them on a GcBitmap.
	/// </summary>
	public partial class BitmapRenderer
	{
		/// <summary>
		/// Widens float bounds by just under one pixel before truncating to int. For example, minX
		/// 10.3 gives (int)9.305 = 9 and maxX 20.2 gives (int)21.195 = 21, so partly covered edge
		/// pixels fall inside the scanned span.
		/// </summary>
		const float PixelEdgeMargin = 0.995f;
		/// <summary>
		/// False once the static constructor has seen PlatformNotSupportedException; the
		/// Multithreaded setter checks the same flag.
		/// </summary>
		static internal bool MultithreadingSupported { get { return !threadingUnsupported; } }

		/// <summary>
		/// Written only by the static constructor, so it is fixed for the life of the process.
		/// </summary>
		static readonly bool threadingUnsupported;
		static BitmapRenderer()
		{
			try
			{
				// Runs one call on the thread pool and blocks until it finishes. If this throws
				// PlatformNotSupportedException, threading is marked unsupported and Multithreaded
				// stays false for every instance.
				Task.WaitAll(Task.Run(() => Interop.LoadSharpGLEasy.ak_()));
			}
			catch(PlatformNotSupportedException)
			{
				threadingUnsupported = true;
			}
		}

		/// <summary>
		/// transform and transformInverse start as identity and are kept in step by the Transform
		/// setter; fills read both.
		/// </summary>
		Matrix3x2 transform = Matrix3x2.Identity;
		Matrix3x2 transformInverse = Matrix3x2.Identity;
		GcBitmap targetBitmap;
		BilevelBitmap bilevelMask;
		GcBitmap BackdropBitmap;
		GrayscaleBitmap grayscaleMask;
		Region clipRegion;
		/// <summary>
		/// clipBounds is meaningful only while clipToBounds is true; it holds the rectangle already
		/// clamped to the bitmap.
		/// </summary>
		Rectangle clipBounds;
		/// <summary>
		/// invertMask is the backing field of BackgroundBitmapContainsUnmodifiedImage, not a mask
		/// setting.
		/// </summary>
		bool clipToBounds, invertMask, aliased, slowAntialiasing, forceAntialiasingForText, multithreaded;
		BlendMode blendMode;
		InterpolationMode interpolationMode = InterpolationMode.Linear;

		/// <summary>
		/// Leaves Bitmap null. Clear and the fill methods throw until a bitmap is assigned, and the
		/// mask and background setters need it for their size checks.
		/// </summary>
		internal BitmapRenderer() { }

		internal BitmapRenderer(GcBitmap source)
		{
			BitmapRegistry.b(source.bb_);
			// The bitmap is not copied; drawing writes straight into the caller's GcBitmap.
			targetBitmap = source;
		}

		/// <summary>
		/// Gets/sets the bitmap into which the drawing operations of this object are performed. After this bitmap
		/// is modified, <see cref="BilevelBitmap"/> 'UpdatedPixelMask' bitmap is updated as well.
		/// </summary>
		public GcBitmap Bitmap
		{
			get
			{
				return targetBitmap;
			}
			internal set
			{
				// Assigning a different bitmap does not recheck UpdatedPixelMask or
				// TransparencyMaskBitmap, whose sizes were checked against the bitmap current when
				// they were set. The fill and clear paths recheck only the background bitmap.
				targetBitmap = value;
			}
		}

		/// <summary>
		/// Gets/sets a <see cref="BilevelBitmap"/> monochrome bitmap having the same pixel dimensions as the 'Bitmap'.
		/// This bitmap indicates which pixels of the drawn-into bitmap were modified, i.e. all pixels for which this 
		/// bitmap has 'true' pixels are in some way modified by the rendering.
		/// </summary>
		public BilevelBitmap UpdatedPixelMask
		{
			get { return bilevelMask; }
			set
			{
				// Null detaches the mask. A non-null mask must match the bitmap's pixel width and
				// height exactly, which also means Bitmap must already be set.
				if (value != null)
				{
					if (value.PixelWidth != targetBitmap.PixelWidth || value.PixelHeight != targetBitmap.PixelHeight)
						throw new Exception(Strings.gr);
				}
				bilevelMask = value;
			}
		}

		/// <summary>
		/// Gets/sets a background bitmap from which the unchanged colors and opacities are taken.
		/// The source bitmap must have the same dimensions as the drawn-into bitmap.
		/// </summary>
		/// <remarks>
		/// <para>Normally, the drawing is based on the contents of the drawn-into bitmap. 
		/// However, in cases when the background bitmap is huge and the vast majority of pixels in the rendering area do not change, 
		/// it may be better to specify it as the BackgroundBitmap, and the drawn-into bitmap as something much smaller, 
		/// specific to the area being changed.</para>
		/// <para>The background bitmap must not be premultiplied and cannot be the drawn-into bitmap itself.</para>
		/// </remarks>
		public GcBitmap BackgroundBitmap
		{
			get { return BackdropBitmap; }
			set 
			{
				// Null turns the background off. Otherwise the checks run in order: not the target
				// itself, has an image, same size, and not premultiplied.
				if (value != null)
				{
					if (value == targetBitmap)
						throw new Exception(Strings.go);
					if (!value.HasImage)
						throw new Exception(Strings.r);
					if (value.PixelWidth != targetBitmap.PixelWidth || value.PixelHeight != targetBitmap.PixelHeight)
						throw new Exception(Strings.gp);
					if (value.Premultiplied)
						throw new Exception(Strings.ab);
				}
				BackdropBitmap = value;
			}
		}


		/// <summary>
		/// Gets/sets a value that specifies whether the callers of the BitmapRenderer promise not to change the contents of
		/// the <see cref = "BackgroundBitmap"/> bitmap. 
		/// </summary>
		/// <remarks>
		/// <para>If the callers promise not to modify the background bitmap, you may set this to true so that the renderer 
		/// can optimize calculations by reusing the intermediate results.</para>
		/// <para>Default is false, it is assumed that the background bitmap contents may have been changed.</para>
		/// </remarks>
		public bool BackgroundBitmapContainsUnmodifiedImage
		{
			// The fill methods pass the negation of this to their workers as backdropMayChange, so
			// true tells them the background bitmap contents have not changed between calls.
			get { return invertMask; }
			set { invertMask = value; }
		}


		/// <summary>
		/// Gets/sets a bitmap that defines additional transparency mask for the drawn-into bitmap.
		/// </summary>
		public GrayscaleBitmap TransparencyMaskBitmap
		{
			get { return grayscaleMask; }
			set
			{
				if (value != null)
				{
					// Must match the bitmap's size, because Clear walks the mask with the bitmap's
					// width as its row stride.
					if (value.PixelWidth != targetBitmap.PixelWidth || value.PixelHeight != targetBitmap.PixelHeight)
						throw new Exception(Strings.gq);
				}
				grayscaleMask = value;
			}
		}

		/// <summary>
		/// Gets/sets the blend mode used when drawing.
		/// </summary>
		/// <value>The blend mode.</value>
		public BlendMode BlendMode
		{
			get => blendMode;
			set => blendMode = value;
		}

		/// <summary>
		/// Gets/sets the <see cref="InterpolationMode"/> used when rendering images.
		/// </summary>
		public InterpolationMode InterpolationMode
		{
			get => interpolationMode; set => interpolationMode = value;
		}

		/// <summary>
		/// Gets/sets the value indicating whether the image rendering is done in aliased mode.
		/// </summary>
		public bool Aliased
		{
			get => aliased; 
			set => aliased = value;
		}

		/// <summary>
		/// Gets/sets a value indicating whether text rendering should be forced to draw antialised.
		/// </summary>
		public bool ForceAntialiasingForText
		{
			get => forceAntialiasingForText;
			set => forceAntialiasingForText = value;
		}

		/// <summary>
		/// Gets/sets a value indicating whether a slow but more precise antialiasing algorithm should be used.
		/// </summary>
		public bool SlowAntialiasing
		{
			get => slowAntialiasing;
			set => slowAntialiasing = value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether multi-threading is allowed for rendering.
		/// </summary>
		/// <value><c>true</c> if multi-threaded; otherwise, <c>false</c>.</value>
		public bool Multithreaded
		{
			get => multithreaded;
			// Requesting true on a platform where threading is unsupported stores false, so the
			// getter can differ from what was assigned.
			set => multithreaded = value && !threadingUnsupported;
		}


		/// <summary>
		/// Gets or sets the 2D transformation matrix.
		/// </summary>
		public Matrix3x2 Transform
		{
			get
			{
				return transform;
			}
			set
			{
				// Work happens only when the matrix actually changes. PixelBlender.fm is called
				// before either field is written, so if it throws, both matrices stay as they
				// were. For a non-invertible matrix, Matrix3x2.Invert fills transformInverse with
				// NaN.
				if (transform != value)
				{
					PixelBlender.fm(value);
					Matrix3x2.Invert(value, out transformInverse);
					transform = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the inverse of the 2D transformation matrix.
		/// </summary>
		public Matrix3x2 TransformInverse
		{
			get
			{
				return transformInverse;
			}
			set
			{
				// Setting this does not touch Transform, and the next change to Transform
				// overwrites it, so any custom inverse must be assigned after Transform.
				transformInverse = value;
			}
		}

		/// <summary>
		/// Gets/sets the clipping region.
		/// </summary>
		public Region ClipRegion
		{
			get
			{
				return clipRegion;
			}
			set
			{
				// While non-null, every fill and Clear takes the region path. Fills intersect a
				// clone, so the stored region is not altered by drawing.
				clipRegion = value;
			}
		}

		/// <summary>
		/// Gets or sets the clipping rectangle.
		/// </summary>
		public Rectangle? ClipRect
		{
			get
			{
				if(clipToBounds)
					return clipBounds;
				return null;
			}
			set
			{
				// Null switches rectangle clipping off but keeps the old clipBounds, which is
				// ignored while clipToBounds is false.
				if (!value.HasValue)
				{
					clipToBounds = false;
					return;
				}
				var bitmap = targetBitmap;
				if (bitmap == null)
					throw new Exception(Strings.q);
				var rect = value.Value;
				// The rectangle is clamped to the bitmap. For X = -10 and Width = 50 on a
				// 30-pixel-wide bitmap, left is 0 and right is min(30, 40) = 30, so the getter
				// returns the clamped rectangle, not the one assigned.
				var left = Math.Max(0, rect.X);
				var right = Math.Min(bitmap.PixelWidth, rect.X + rect.Width);
				var top = Math.Max(0, rect.Y);
				var bottom = Math.Min(bitmap.PixelHeight, rect.Y + rect.Height);
				// A rectangle wholly outside the bitmap (for example X = 40 on a width of 30)
				// gives right < left and becomes Rectangle.Empty. Clipping stays on, so nothing is
				// drawn.
				if (right >= left && bottom >= top)
					clipBounds = new Rectangle(left, top, right - left, bottom - top);
				else
					clipBounds = Rectangle.Empty;
				clipToBounds = true;
			}
		}

		public void Clear(Color color)
		{
			// ToArgb packs the colour as alpha, red, green, blue; the cast keeps those bits
			// unchanged.
			Clear((uint)color.ToArgb());
		}

		/// <summary>
		/// Fills the bitmap with the specified color.
		/// </summary>
		/// <param name="color">The color.</param>
		public unsafe void Clear(uint color = 0xffffffu)
		{
			var bitmap = targetBitmap;
			if (bitmap == null)
				throw new Exception(Strings.q);
			// With a clip region, only the region's spans are filled and this method returns
			// early, so the pixel-mask update below is skipped here.
			if (clipRegion != null)
			{
				ClearClipRegion(clipRegion, color);
				return;
			}
			if (grayscaleMask == null)
			{
				// With no transparency mask, the bitmap clears itself. ClipRect is null when no
				// clip rectangle is set, which means the whole bitmap.
				bitmap.Clear(color, ClipRect);
			}
			else
			{
				// With a transparency mask, each pixel is replaced by PixelBlender.v applied to
				// the colour and that pixel's mask byte, within the clip bounds or the whole
				// bitmap.
				int left, right, top, bottom;
				int W = bitmap.PixelWidth;
				if (!clipToBounds)
				{
					left = 0;
					right = W;
					top = 0;
					bottom = bitmap.PixelHeight;
				}
				else
				{
					left = clipBounds.X;
					right = clipBounds.Right;
					top = clipBounds.Y;
					bottom = clipBounds.Bottom;
				}
				// Both pointers start at row top and advance by the bitmap width W per row. This
				// relies on the mask having the same width, which the TransparencyMaskBitmap
				// setter enforces.
				uint* p = bitmap.bc_ + (top * W);
				byte* m = grayscaleMask.bg_ + (top * W);
				for (int y = top; y < bottom; y++)
				{
					for (int x = left; x < right; x++)
						p[x] = PixelBlender.v(color, m[x]);
					m += W;
					p += W;
				}
			}
			// Marks every pixel in the cleared area as updated: the clip rectangle when one is
			// set, otherwise the whole mask.
			if (bilevelMask != null)
			{
				if (clipToBounds)
					bilevelMask.Clear(true, clipBounds);
				else
					bilevelMask.Clear(true);
			}
		}

		/// <summary>
		/// Fills the part of the bitmap covered by region with a colour, after the same bitmap and
		/// background checks the fills make. It passes row bands to b either directly or on four
		/// tasks.
		/// </summary>
		void ClearClipRegion(Region region, uint color)
		{
			GcBitmap bitmap;

			// the following code runs through all the rows of the bitmap,
			// and fills the span that is specified by the region.
			//
			// This is used where the bitmat is NOT premultiplied. 
			// If the bitmap is premultiplied, the alpha of the color is used in a different way
			// so this function can't be used.

			uint fillColor = color;
			bitmap = targetBitmap;
			// On an opaque target the alpha byte of the colour is forced to 0xff. A non-opaque
			// premultiplied target is rejected.
			if (bitmap.Opaque)
				fillColor |= 0xff000000;
			else if (bitmap.Premultiplied)
				throw new Exception(Strings.ab);
			GcBitmap backdrop;
			backdrop = BackdropBitmap;
			// Without a background bitmap, the target itself serves as the backdrop. These checks
			// are repeated at draw time because either bitmap may have been changed after
			// BackgroundBitmap was assigned; here a premultiplied backdrop passes if it is opaque.
			if (backdrop == null)
				backdrop = bitmap;
			else
			{
				if (!backdrop.HasImage)
					throw new Exception(Strings.r);
				if (backdrop.PixelWidth != bitmap.PixelWidth || backdrop.PixelHeight != bitmap.PixelHeight)
					throw new Exception(Strings.gp);
				if (backdrop.Premultiplied && !backdrop.Opaque)
					throw new Exception(Strings.ab);
			}
			// If this call on the region returns false, nothing is drawn.
			if (!region.a(Matrix3x2.Identity))
				return;
			Rectangle bounds;
			if (!clipToBounds)
				bounds = new Rectangle(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
			else
				bounds = clipBounds;

			// The region's horizontal extent is widened by PixelEdgeMargin, truncated and clamped
			// to the clip bounds or bitmap. An empty span returns before any rows are touched.
			int left = Math.Max((int)(region.r - PixelEdgeMargin), bounds.X);
			int right = Math.Min((int)(region.s + PixelEdgeMargin), bounds.Right);
			if (left >= right)
				return;
			int top = Math.Max((int)(region.t - PixelEdgeMargin), bounds.Y);
			int bottom = Math.Min((int)(region.u + PixelEdgeMargin), bounds.Bottom);
			// Fields are copied into locals so that all band tasks see the same settings even if a
			// property changes while they run.
			BilevelBitmap bilevel = bilevelMask;
			GrayscaleBitmap grayscale = grayscaleMask;
			bool isAliased = aliased;
			bool slow = slowAntialiasing;
			// Bands are used only when there are at least 8 rows, which gives each band at least 2
			// rows. With 8 rows from 0, the splits are 2, 4 and 6.
			if (multithreaded && bottom - top >= 8)
			{
				int y1, y2, y3;
				// Quarter, then a third of the rest, then half of the rest. For 100 rows from 0
				// this gives y1 = 25, y2 = 25 + 75/3 = 50 and y3 = 50 + 50/2 = 75. The bands are
				// contiguous and disjoint, so the tasks write separate rows.
				y1 = ((bottom - top) >> 2) + top;
				y2 = (bottom - y1) / 3 + y1;
				y3 = ((bottom - y2) >> 1) + y2;
				Task.WaitAll(
					Task.Run(() =>
					   BitmapRenderer.b(top, y1, left, right, fillColor, bitmap, backdrop, grayscale, bilevel, region, isAliased, slow)),
					Task.Run(() =>
					   BitmapRenderer.b(y1, y2, left, right, fillColor, bitmap, backdrop, grayscale, bilevel, region, isAliased, slow)),
					Task.Run(() =>
					   BitmapRenderer.b(y2, y3, left, right, fillColor, bitmap, backdrop, grayscale, bilevel, region, isAliased, slow)),
					Task.Run(() =>
					   BitmapRenderer.b(y3, bottom, left, right, fillColor, bitmap, backdrop, grayscale, bilevel, region, isAliased, slow))

				);
			}
			else
				BitmapRenderer.b(top, bottom, left, right, fillColor, bitmap, backdrop, grayscale, bilevel, region, isAliased, slow);
		}

		public void FillPath(GraphicsPath path, Color color)
		{
			FillPath(path, (uint)color.ToArgb());
		}

		/// <summary>
		/// Fills the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="color">The color.</param>
		public void FillPath(GraphicsPath path, uint color)
		{
			// The path is checked before any other work, including the clip-region branch.
			if(path == null)
				throw new ArgumentNullException(nameof(path));
			// The clone is intersected with the path mapped through transform, so the result is
			// already in device space and DrawImage gets the identity matrix to avoid applying the
			// transform twice.
			if (clipRegion != null)
			{
				Region rgn = clipRegion.Clone();
				rgn.CombineWithPath(path, RegionCombineMode.Intersect, transform);
				DrawImage(rgn, color, Matrix3x2.Identity);
				return;
			}
			GcBitmap bitmap;
			GcBitmap backdrop;
			BilevelBitmap bilevel;
			GrayscaleBitmap grayscale;
			bool useBackdrop, backdropMayChange, winding, isAliased;
			IFigure[] figures;
			float minX, maxX, minY, maxY;
			int figureCount;
			Matrix3x2 matrix;
			bitmap = targetBitmap;
			if (bitmap == null)
				throw new Exception(Strings.q);
			// The target may be premultiplied only if it is opaque.
			if (bitmap.Premultiplied && !bitmap.Opaque)
				throw new Exception(Strings.ab);
			backdrop = BackdropBitmap;
			useBackdrop = true;
			// useBackdrop tells the worker whether a separate background bitmap was supplied,
			// since backdrop is never null past this point.
			if (backdrop == null)
			{
				// Only when there is no background bitmap, the fill ends here if PixelBlender.cb
				// returns false for the colour.
				if (!PixelBlender.cb(color))
					return;
				backdrop = bitmap;
				useBackdrop = false;
			}
			else
			{
				if (!backdrop.HasImage)
					throw new Exception(Strings.r);
				if (backdrop.PixelWidth != bitmap.PixelWidth || backdrop.PixelHeight != bitmap.PixelHeight)
					throw new Exception(Strings.gp);
				if (backdrop.Premultiplied && !backdrop.Opaque)
					throw new Exception(Strings.ab);
			}
			// Figures whose Flatten returns false are skipped. The first figure that flattens
			// seeds the bounds, so the starting zeros never widen the box.
			minX = 0;
			maxX = 0;
			minY = 0;
			maxY = 0;
			figures = path.Figures;
			figureCount = 0;
			matrix = transform;
			for (int i = 0; i < figures.Length; i++)
			{
				IFigure fig = figures[i];
				if (!fig.Flatten(matrix))
					continue;
				if (figureCount != 0)
				{
					if (minX > fig.TransformedMinX)
						minX = fig.TransformedMinX;
					if (maxX < fig.TransformedMaxX)
						maxX = fig.TransformedMaxX;
					if (minY > fig.TransformedMinY)
						minY = fig.TransformedMinY;
					if (maxY < fig.TransformedMaxY)
						maxY = fig.TransformedMaxY;
				}
				else
				{
					minX = fig.TransformedMinX;
					maxX = fig.TransformedMaxX;
					minY = fig.TransformedMinY;
					maxY = fig.TransformedMaxY;
				}
				figureCount++;
			}
			// No figure flattened, so there is nothing to fill.
			if (figureCount == 0)
				return;
			var points = new PointF[figureCount][];
			int pointIndex = 0;
			int intersectionCount = 0;
			// Slots are filled in figure order, but only for figures with a positive
			// MaxIntersections. intersectionCount is the sum of those values and is passed to
			// every worker call.
			for (int i = 0; i < figures.Length; i++)
			{
				IFigure fig = figures[i];
				int maxIntersections = fig.MaxIntersections;
				if (maxIntersections <= 0)
					continue;
				points[pointIndex] = fig.TransformedPoints;
				intersectionCount = (intersectionCount + maxIntersections);
				pointIndex++;
			}

			Rectangle bounds;
			if (!clipToBounds)
				bounds = new Rectangle(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
			else
				bounds = clipBounds;

			// Same widening and clamping as in ClearClipRegion. An empty horizontal span returns
			// before the vertical range is computed.
			var left = Math.Max((int)(minX - PixelEdgeMargin), bounds.X);
			var right = Math.Min((int)(maxX + PixelEdgeMargin), bounds.Right);
			if (left >= right)
				return;
			bilevel = bilevelMask;
			grayscale = grayscaleMask;
			int top = Math.Max((int)(minY - PixelEdgeMargin), bounds.Y);
			int bottom = Math.Min((int)(maxY + PixelEdgeMargin), bounds.Bottom);
			// A background marked as unmodified is reported to the worker as not changing.
			backdropMayChange = !invertMask;
			winding = path.FillMode == FillMode.Winding;
			isAliased = aliased;
			var slow = slowAntialiasing;
			// Same band split as in ClearClipRegion: at least 8 rows, four tasks, with
			// Task.WaitAll blocking until every band is done.
			if (multithreaded && bottom - top >= 8)
			{
				int y1, y2, y3;
				y1 = ((bottom - top) >> 2) + top;
				y2 = (bottom - y1) / 3 + y1;
				y3 = ((bottom - y2) >> 1) + y2;
				Task.WaitAll(
					Task.Run(() =>
					   c(top, y1, left, right, points, color, winding, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, intersectionCount, blendMode, isAliased, slow)),
					Task.Run(() =>
					   c(y1, y2, left, right, points, color, winding, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, intersectionCount, blendMode, isAliased, slow)),
					Task.Run(() =>
					   c(y2, y3, left, right, points, color, winding, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, intersectionCount, blendMode, isAliased, slow)),
					Task.Run(() =>
					   c(y3, bottom, left, right, points, color, winding, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, intersectionCount, blendMode, isAliased, slow))

				);
			}
			else
				c(top, bottom, left, right, points, color, winding, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, intersectionCount, blendMode, isAliased, slow);
		}

		/// <summary>
		/// Fills the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="brush">The brush.</param>
		/// <exception cref="ArgumentNullException">path</exception>
		public void FillPath(GraphicsPath path, Brush brush)
		{
			// A solid brush goes through the colour overload, which does its own null check on the
			// path.
			if (brush is SolidBrush solidBrush)
			{
				FillPath(path, solidBrush.Color);
				return;
			}
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			// A null or invisible brush draws nothing and is not an error; hatch brushes have
			// their own routine.
			if (brush == null || !brush.Visible)
				return;
			var hb = brush as HatchBrush;
			if (hb != null)
			{
				FillPathWithHatch(path, hb);
				return;
			}

			float minX, maxX, minY, maxY, srcMinX, srcMaxX, srcMinY, srcMaxY;

			IFigure[] figures;
			Matrix3x2 matrix;
			Matrix3x2 inverse;
			int figureCount;
			// With a clip region, the path is intersected with a clone. Both the clipped clone and
			// the region returned by CombineWithPath are passed to FillWithGradient, along with
			// transformInverse for the brush.
			if (clipRegion != null)
			{
				Region clip = clipRegion.Clone();
				Region pathRegion = clip.CombineWithPath(path, RegionCombineMode.Intersect, transform);
				FillWithGradient(clip, null, brush, pathRegion, Matrix3x2.Identity, transformInverse);
				return;
			}

			GcBitmap bitmap;
			GcBitmap backdrop;
			bool useBackdrop;
			bitmap = targetBitmap;
			if (bitmap == null)
				throw new Exception(Strings.q);
			if (bitmap.Premultiplied && !bitmap.Opaque)
				throw new Exception(Strings.ab);
			// Same target and background checks as the colour overload, but without the
			// PixelBlender.cb early exit.
			backdrop = BackdropBitmap;
			useBackdrop = true;
			if (backdrop == null)
			{
				backdrop = bitmap;
				useBackdrop = false;
			}
			else
			{
				if (!backdrop.HasImage)
					throw new Exception(Strings.r);
				if (backdrop.PixelWidth != bitmap.PixelWidth || backdrop.PixelHeight != bitmap.PixelHeight)
					throw new Exception(Strings.gp);
				if (backdrop.Premultiplied && !backdrop.Opaque)
					throw new Exception(Strings.ab);
			}
			minX = 0;
			maxX = 0;
			minY = 0;
			maxY = 0;
			srcMinX = 0;
			srcMaxX = 0;
			srcMinY = 0;
			srcMaxY = 0;
			figures = path.Figures;
			matrix = transform;
			inverse = transformInverse;
			figureCount = 0;
			for (int i = 0; i < figures.Length; i++)
			{
				IFigure figure = figures[i];
				if (!figure.Flatten(matrix))
					continue;
				PointF[] figurePoints = figure.TransformedPoints;
				if (figureCount != 0)
				{
					if (minX > figure.TransformedMinX)
						minX = figure.TransformedMinX;
					if (maxX < figure.TransformedMaxX)
						maxX = figure.TransformedMaxX;
					if (minY > figure.TransformedMinY)
						minY = figure.TransformedMinY;
					if (maxY < figure.TransformedMaxY)
						maxY = figure.TransformedMaxY;
				}
				else
				{
					minX = figure.TransformedMinX;
					maxX = figure.TransformedMaxX;
					minY = figure.TransformedMinY;
					maxY = figure.TransformedMaxY;
					// Each transformed point is passed with transformInverse to PixelBlender.gd,
					// and the extremes of the results across all flattened figures form brushArea.
					// Seeding from element 0 requires the first flattened figure to have at least
					// one point.
					PointF first = PixelBlender.gd(figurePoints[0], inverse);
					srcMaxX = srcMinX = first.X;
					srcMaxY = srcMinY = first.Y;
				}
				figureCount++;
				for (int k = 0; k < figurePoints.Length; k++)
				{
					PointF pt = PixelBlender.gd(figurePoints[k], inverse);
					if (srcMinX > pt.X)
						srcMinX = pt.X;
					if (srcMaxX < pt.X)
						srcMaxX = pt.X;
					if (srcMinY > pt.Y)
						srcMinY = pt.Y;
					if (srcMaxY < pt.Y)
						srcMaxY = pt.Y;
				}

			}
			if (figureCount == 0)
				return;
			// brushArea is the rectangle the linear and radial fills are built against. The image
			// brush fill does not receive it.
			var brushArea = new RectangleF(srcMinX, srcMinY, srcMaxX - srcMinX, srcMaxY - srcMinY);
			akd fill = null;

			if (brush is LinearGradientBrush linear)
				fill = new LinearGradientFill(linear, brushArea);
			else if (brush is RadialGradientBrush radial)
			{
				// For a radial brush, ay_ selects RadialGradientFillExtended over
				// RadialGradientFill.
				fill = radial.ay_ ? (akd)new RadialGradientFillExtended(radial, brushArea) : new RadialGradientFill(radial, brushArea);
			}
			else if (brush is ImageBrush image)
				fill = new ImageBrushFill(image);

			// Brush types other than linear, radial or image leave fill null and draw nothing.
			if (fill == null)
				return;

			var points = new PointF[figureCount][];
			int pointIndex = 0;
			int intersectionCount = 0;
			for (int i = 0; i < figures.Length; i++)
			{
				IFigure figure = figures[i];
				int maxIntersections = figure.MaxIntersections;
				if (maxIntersections <= 0)
					continue;
				points[pointIndex] = figure.TransformedPoints;
				intersectionCount = (intersectionCount + maxIntersections);
				pointIndex++;
			}
			Rectangle bounds;
			if (!clipToBounds)
				bounds = new Rectangle(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
			else
				bounds = clipBounds;
			int left = Math.Max((int)(minX - PixelEdgeMargin), bounds.X);
			int right = Math.Min((int)(maxX + PixelEdgeMargin), bounds.Right);
			// fill.gd() is called on this early exit as well as after drawing, so every path that
			// creates fill calls it once.
			if (left >= right)
			{
				fill.gd();
				return;
			}
			BilevelBitmap bilevel = bilevelMask;
			GrayscaleBitmap grayscale = grayscaleMask;
			int top = Math.Max((int)(minY - PixelEdgeMargin), bounds.Y);
			int bottom = Math.Min((int)(maxY + PixelEdgeMargin), bounds.Bottom);
			bool backdropMayChange = !invertMask;
			bool winding = path.FillMode == FillMode.Winding;
			bool isAliased = aliased;
			bool slow = slowAntialiasing;
			if (multithreaded && bottom - top >= 8)
			{
				int y1, y2, y3;
				y1 = ((bottom - top) >> 2) + top;
				y2 = (bottom - y1) / 3 + y1;
				y3 = ((bottom - y2) >> 1) + y2;
				Task.WaitAll(
					Task.Run(() =>
					   d(top, y1, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow)),
					Task.Run(() =>
					   d(y1, y2, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow)),
					Task.Run(() =>
					   d(y2, y3, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow)),
					Task.Run(() =>
					   d(y3, bottom, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow))

				);
			}
			else
				d(top, bottom, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow);
			// Called only after Task.WaitAll has returned, so no band task still uses fill.
			fill.gd();
		}

		/// <summary>
		/// Fills the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="brushBounds">The boundaries within which the brush is spread.</param>
		/// <exception cref="ArgumentNullException">path</exception>
		public void FillPath(GraphicsPath path, Brush brush, RectangleF brushBounds)
		{
			// Same flow as the brush overload above, except the caller's brushBounds replaces the
			// computed brushArea, so no inverse-mapped source bounds are needed.
			if (brush is SolidBrush solidBrush)
			{
				FillPath(path, solidBrush.Color);
				return;
			}
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			if (brush == null || !brush.Visible)
				return;
			var hb = brush as HatchBrush;
			if (hb != null)
			{
				FillPathWithHatch(path, hb);
				return;
			}

			IFigure[] figures;
			Matrix3x2 matrix;
			Matrix3x2 inverse;
			int figureCount;
			// With a clip region, the intersected clone goes to FillRectangleWithBrush with the
			// caller's bounds and transformInverse.
			if (clipRegion != null)
			{
				Region clip = clipRegion.Clone();
				clip.CombineWithPath(path, RegionCombineMode.Intersect, transform);
				FillRectangleWithBrush(clip, brush, brushBounds, Matrix3x2.Identity, transformInverse);
				return;
			}

			GcBitmap bitmap;
			GcBitmap backdrop;
			bool useBackdrop;
			bitmap = targetBitmap;
			if (bitmap == null)
				throw new Exception(Strings.q);
			if (bitmap.Premultiplied && !bitmap.Opaque)
				throw new Exception(Strings.ab);
			backdrop = BackdropBitmap;
			useBackdrop = true;
			if (backdrop == null)
			{
				backdrop = bitmap;
				useBackdrop = false;
			}
			else
			{
				if (!backdrop.HasImage)
					throw new Exception(Strings.r);
				if (backdrop.PixelWidth != bitmap.PixelWidth || backdrop.PixelHeight != bitmap.PixelHeight)
					throw new Exception(Strings.gp);
				if (backdrop.Premultiplied && !backdrop.Opaque)
					throw new Exception(Strings.ab);
			}
			float minX, maxX, minY, maxY;
			minX = 0;
			maxX = 0;
			minY = 0;
			maxY = 0;
			figures = path.Figures;
			matrix = transform;
			inverse = transformInverse;
			figureCount = 0;
			for (int i = 0; i < figures.Length; i++)
			{
				IFigure figure = figures[i];
				if (!figure.Flatten(matrix))
					continue;
				_ = figure.TransformedPoints;
				if (figureCount != 0)
				{
					if (minX > figure.TransformedMinX)
						minX = figure.TransformedMinX;
					if (maxX < figure.TransformedMaxX)
						maxX = figure.TransformedMaxX;
					if (minY > figure.TransformedMinY)
						minY = figure.TransformedMinY;
					if (maxY < figure.TransformedMaxY)
						maxY = figure.TransformedMaxY;
				}
				else
				{
					minX = figure.TransformedMinX;
					maxX = figure.TransformedMaxX;
					minY = figure.TransformedMinY;
					maxY = figure.TransformedMaxY;
				}
				figureCount++;
			}
			if (figureCount == 0)
				return;
			// Linear and radial fills are spread over brushBounds exactly as given; the image fill
			// ignores them.
			akd fill = null;

			if (brush is LinearGradientBrush linear)
				fill = new LinearGradientFill(linear, brushBounds);
			else if (brush is RadialGradientBrush radial)
			{
				fill = radial.ay_ ? (akd)new RadialGradientFillExtended(radial, brushBounds) : new RadialGradientFill(radial, brushBounds);
			}
			else if (brush is ImageBrush image)
				fill = new ImageBrushFill(image);

			if (fill == null)
				return;

			var points = new PointF[figureCount][];
			int pointIndex = 0;
			int intersectionCount = 0;
			for (int i = 0; i < figures.Length; i++)
			{
				IFigure figure = figures[i];
				int maxIntersections = figure.MaxIntersections;
				if (maxIntersections <= 0)
					continue;
				points[pointIndex] = figure.TransformedPoints;
				intersectionCount = (intersectionCount + maxIntersections);
				pointIndex++;
			}
			Rectangle bounds;
			if (!clipToBounds)
				bounds = new Rectangle(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
			else
				bounds = clipBounds;
			int left = Math.Max((int)(minX - PixelEdgeMargin), bounds.X);
			int right = Math.Min((int)(maxX + PixelEdgeMargin), bounds.Right);
			if (left >= right)
			{
				fill.gd();
				return;
			}
			BilevelBitmap bilevel = bilevelMask;
			GrayscaleBitmap grayscale = grayscaleMask;
			int top = Math.Max((int)(minY - PixelEdgeMargin), bounds.Y);
			int bottom = Math.Min((int)(maxY + PixelEdgeMargin), bounds.Bottom);
			bool backdropMayChange = !invertMask;
			bool winding = path.FillMode == FillMode.Winding;
			bool isAliased = aliased;
			bool slow = slowAntialiasing;
			if (multithreaded && bottom - top >= 8)
			{
				int y1, y2, y3;
				y1 = ((bottom - top) >> 2) + top;
				y2 = (bottom - y1) / 3 + y1;
				y3 = ((bottom - y2) >> 1) + y2;
				Task.WaitAll(
					Task.Run(() =>
					   d(top, y1, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow)),
					Task.Run(() =>
					   d(y1, y2, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow)),
					Task.Run(() =>
					   d(y2, y3, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow)),
					Task.Run(() =>
					   d(y3, bottom, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow))

				);
			}
			else
				d(top, bottom, left, right, points, fill, inverse, winding, intersectionCount, bitmap, backdrop, grayscale, bilevel, useBackdrop, backdropMayChange, blendMode, isAliased, slow);
			// Called once after every band has finished, matching the early-return call above.
			fill.gd();
		}

		/// <summary>
		/// Converts the colour to packed ARGB and delegates.
		/// </summary>
		public void FillRegion(Region region, Color color)
		{
			FillRegion(region, (uint)color.ToArgb());
		}

		public void FillRegion(Region region, uint color)
		{
			if (region == null)
				throw new ArgumentNullException(nameof(region));
			// Without a clip region, the region goes to DrawImage with the current transform. With
			// one, the transform is applied during the intersection, so identity is passed
			// instead.
			if(this.clipRegion == null)
			{
				DrawImage(region, color, transform);
				return;
			}
			Region clipRegion = this.clipRegion.Clone();
			clipRegion.CombineWithRegion(region, RegionCombineMode.Intersect, transform);
			DrawImage(clipRegion, color, Matrix3x2.Identity);
		}

		public void FillRegion(Region region, Brush brush)
		{
			// Solid brushes are handled by the colour overload, which performs its own null check
			// on the region.
			if (brush is SolidBrush b)
			{
				FillRegion(region, b.Color);
				return;
			}

			if (region == null)
				throw new ArgumentNullException(nameof(region));
			if (brush == null || !brush.Visible)
				return;
			// Hatch brushes follow the same rule as colours: the transform is passed to the helper
			// only when no intersection has already applied it.
			var hb = brush as HatchBrush;
			if (hb != null)
			{
				if (this.clipRegion == null)
				{
					FillRegionWithHatch(region, hb, transform);
					return;
				}
				Region clipRegion = this.clipRegion.Clone();
				clipRegion.CombineWithRegion(region, RegionCombineMode.Intersect, transform);
				FillRegionWithHatch(clipRegion, hb, Matrix3x2.Identity);
				return;
			}

			// Here clipRegion is the field. The unclipped region is passed both as the area to
			// fill and as the shape for the brush, together with transform and its inverse.
			if(clipRegion == null)
			{
				FillWithGradient(region, null, brush, region, transform, transformInverse);
				return;
			}
			// The intersected clone is the area to fill, and the region returned by
			// CombineWithRegion is passed separately to FillWithGradient.
			Region clipRegion2 = this.clipRegion.Clone();
			Region tpb = clipRegion2.CombineWithRegion(region, RegionCombineMode.Intersect, transform);
			FillWithGradient(clipRegion2, null, brush, tpb, Matrix3x2.Identity, transformInverse);
		}

		public void FillRegion(Region region, Brush brush, RectangleF brushBounds)
		{
			// Same dispatch as the previous overload, but non-hatch brushes go to
			// FillRectangleWithBrush with the caller's brushBounds.
			if (brush is SolidBrush b)
			{
				FillRegion(region, b.Color);
				return;
			}

			if (region == null)
				throw new ArgumentNullException(nameof(region));
			if (brush == null || !brush.Visible)
				return;
			var hb = brush as HatchBrush;
			if (hb != null)
			{
				if (this.clipRegion == null)
				{
					FillRegionWithHatch(region, hb, transform);
					return;
				}
				Region clipRegion = this.clipRegion.Clone();
				clipRegion.CombineWithRegion(region, RegionCombineMode.Intersect, transform);
				FillRegionWithHatch(clipRegion, hb, Matrix3x2.Identity);
				return;
			}

			// Without a clip region, the region is drawn under the current transform. Otherwise
			// the intersected clone is drawn with the identity matrix.
			if (clipRegion == null)
			{
				FillRectangleWithBrush(region, brush, brushBounds, transform, transformInverse);
				return;
			}
			Region clipRegion2 = this.clipRegion.Clone();
			clipRegion2.CombineWithRegion(region, RegionCombineMode.Intersect, transform);
			FillRectangleWithBrush(clipRegion2, brush, brushBounds, Matrix3x2.Identity, transformInverse);
		}

		/// <summary>
		/// Pairs sum to 1: SixthStep with FiveSixthsStep, TenthStep with NineTenthsStep, and
		/// ThreeTenthsStep with SevenTenthsStep. HalfStep and MidpointFraction are both 0.5.
		/// </summary>
		const float SixthStep = 1f / 6f;
		const float HalfStep = 0.5f;
		const float FiveSixthsStep = 5f / 6f;
		const float TenthStep = 0.1f;
		const float ThreeTenthsStep = 0.3f;
		const float MidpointFraction = 0.5f;
		const float SevenTenthsStep = 0.7f;
		const float NineTenthsStep = 0.9f;
		/// <summary>
		/// These static readonly arrays are shared by every renderer instance, so changing one of
		/// their elements affects all of them.
		/// </summary>
		static readonly float[] dotLeaderDashPattern = new float[] { 0, 2.5f };
		static readonly float[] edgeSpans = new float[] { 4, 1 };
	}

}
