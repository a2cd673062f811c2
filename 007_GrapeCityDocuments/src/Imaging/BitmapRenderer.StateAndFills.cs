using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Localization;
using GrapeCity.Documents.Buffers;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Threading.Tasks;
namespace GrapeCity.Documents.Imaging
{
	/// <summary>
	/// Renders shapes onto a <see cref="T:GrapeCity.Documents.Imaging.GcBitmap" />.
	/// </summary>
	/// <remarks>
	/// Each shape's position is based on World Coordinate System (WCS)
	/// unless otherwise stated.
	/// When a <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> different from <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.Bitmap" /> is set,
	/// Each shape's position is based on Virtual Coordinate System (VCS)
	/// instead of WCS, and <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.Transform" /> is overwritten when it is set.
	/// </remarks>
	public partial class BitmapRenderer
	{
		private static readonly bool threadingUnsupported;

		private GcBitmap bitmap;

		private BilevelBitmap bilevelBitmap;

		private GcBitmap backgroundBitmap;

		private GrayscaleBitmap grayscaleBitmap;

		private Matrix3x2 baseTransform = Matrix3x2.Identity;

		private Matrix3x2 transformInverse = Matrix3x2.Identity;

		private Region clipRegion;

		private bool hasClipBounds;

		private Rectangle clipBounds;

		private BlendMode blendMode;

		private InterpolationMode interpolationMode = InterpolationMode.Linear;

		private bool backgroundUnmodified;

		private bool aliased;

		private bool highQualityMode;

		private bool forceAntialiasingForText;

		private bool multithreaded;

		private const float OneSixth = 1f / 6f;

		private const float HalfSpan = 1f / 2f;

		private const float FiveSixths = 5f / 6f;

		private const float TenthStep = 1f / 10f;

		private const float ThreeTenths = 3f / 10f;

		private const float HalfOffset = 1f / 2f;

		private const float SevenTenths = 7f / 10f;

		private const float NineTenths = 9f / 10f;

		private static readonly float[] SparsePattern;

		private static readonly float[] DensePattern;

		/// <summary>
		/// Determines if the current platform supports multithreading.
		/// </summary>
		internal static bool ThreadingSupported
		{
			get
			{
				return !threadingUnsupported;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="T:GrapeCity.Documents.Imaging.GcBitmap" /> object to render to.
		/// </summary>
		public GcBitmap Bitmap
		{
			get
			{
				return bitmap;
			}
			internal set
			{
				bitmap = value;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="T:GrapeCity.Documents.Imaging.BilevelBitmap" /> object that contains information about which
		/// pixels are updated when the <see cref="M:GrapeCity.Documents.Imaging.GcBitmap.UpdateData" />
		/// method is called.
		/// </summary>
		/// <remarks>
		/// The size of the <see cref="T:GrapeCity.Documents.Imaging.BilevelBitmap" /> object must be the same as the
		/// <see cref="T:GrapeCity.Documents.Imaging.GcBitmap" /> to be updated.
		/// </remarks>
		public BilevelBitmap UpdatedPixelMask
		{
			get
			{
				return bilevelBitmap;
			}
			set
			{
				if (value != null)
				{
					// Bitmap must be set first, because the size check reads it.
					if (value.PixelWidth != bitmap.PixelWidth || value.PixelHeight != bitmap.PixelHeight)
					{
						throw new Exception(Strings.UpdatedPixelMaskSizeMismatch);
					}
				}
				bilevelBitmap = value;
			}
		}

		/// <summary>
		/// If this <see cref="T:GrapeCity.Documents.Imaging.BitmapRenderer" /> object is used to update a pixel-block
		/// of a full image, a full-size <see cref="T:GrapeCity.Documents.Imaging.GcBitmap" /> object with
		/// the original image must be set to this property.
		/// </summary>
		/// <remarks>
		/// Must be the same size as the destination.
		/// You can conserve memory by having the destination the same size as the image being updated,
		/// only sending the pixels that are changing
		/// </remarks>
		public GcBitmap BackgroundBitmap
		{
			get
			{
				return backgroundBitmap;
			}
			set
			{
				if (value != null)
				{
					// The background must be a different bitmap from the destination, already hold
					// image data, match the destination's size and not be premultiplied.
					if (value == bitmap)
					{
						throw new Exception(Strings.BackgroundIsTarget);
					}
					if (!value.HasImage)
					{
						throw new Exception(Strings.BackgroundHasNoImage);
					}
					if (value.PixelWidth != bitmap.PixelWidth || value.PixelHeight != bitmap.PixelHeight)
					{
						throw new Exception(Strings.BackgroundSizeMismatch);
					}
					if (value.Premultiplied)
					{
						throw new Exception(Strings.PremultipliedNotOpaque);
					}
				}
				backgroundBitmap = value;
			}
		}

		/// <summary>
		/// Indicates the <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> image contents
		/// are unmodified by the renderer, and can be relied upon to be correct when in alpha blending mode.
		/// Defaults to false.
		/// </summary>
		public bool BackgroundBitmapContainsUnmodifiedImage
		{
			get
			{
				return backgroundUnmodified;
			}
			set
			{
				backgroundUnmodified = value;
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="T:GrapeCity.Documents.Imaging.GrayscaleBitmap" /> object that contains transparency (alpha) information.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The size of the transparency mask must match the destination dimensions.
		/// Lighter extents in the mask result in larger transparency values in the source.
		/// </para>
		/// </remarks>
		public GrayscaleBitmap TransparencyMaskBitmap
		{
			get
			{
				return grayscaleBitmap;
			}
			set
			{
				if (value != null)
				{
					// The mask must match the destination pixel for pixel, because fills index it
					// with the same row and column offsets.
					if (value.PixelWidth != bitmap.PixelWidth || value.PixelHeight != bitmap.PixelHeight)
					{
						throw new Exception(Strings.TransparencyMaskSizeMismatch);
					}
				}
				grayscaleBitmap = value;
			}
		}

		/// <summary>
		/// Gets or sets the blend mode used to render shapes.
		/// </summary>
		public BlendMode BlendMode
		{
			get
			{
				return blendMode;
			}
			set
			{
				blendMode = value;
			}
		}

		/// <summary>
		/// Specifies how data is interpolated for images that are rendered.
		/// </summary>
		/// <seealso cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.SlowAntialiasing" />
		public InterpolationMode InterpolationMode
		{
			get
			{
				return interpolationMode;
			}
			set
			{
				interpolationMode = value;
			}
		}

		/// <summary>
		/// Use the fastest method possible to limit colors to the target pixels.
		/// </summary>
		public bool Aliased
		{
			get
			{
				return aliased;
			}
			set
			{
				aliased = value;
			}
		}

		public bool ForceAntialiasingForText
		{
			get
			{
				return forceAntialiasingForText;
			}
			set
			{
				forceAntialiasingForText = value;
			}
		}

		/// <summary>
		/// For <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.InterpolationMode" />s that are not already slow,
		/// pick a slower interpolation result, if available.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Drawing text and lines slower will not produce a better visual result.
		/// </para>
		/// <para>
		/// Specifies the method used to smooth edges of shapes.
		/// </para>
		/// </remarks>
		public bool SlowAntialiasing
		{
			get
			{
				return highQualityMode;
			}
			set
			{
				highQualityMode = value;
			}
		}

		public bool Multithreaded
		{
			get
			{
				return multithreaded;
			}
			set
			{
				// A request for threading is silently ignored on platforms where the startup probe
				// failed.
				multithreaded = (value && !threadingUnsupported);
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="T:System.Numerics.Matrix3x2" /> that represents a geometric transform that is applied to the rendered shape.
		/// </summary>
		/// <remarks>
		/// When the <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.Bitmap" /> is a part of a larger surface,
		/// Graphics.Transform may be overwritten when the
		/// <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> property is set.
		/// </remarks>
		public Matrix3x2 Transform
		{
			get
			{
				return baseTransform;
			}
			set
			{
				// The inverse is recomputed only when the matrix actually changes, keeping
				// TransformInverse paired with Transform. Setting TransformInverse directly breaks
				// that pairing until Transform changes again.
				if (baseTransform != value)
				{
					ContourFlags.CheckTransform(value);
					Matrix3x2.Invert(value, out transformInverse);
					baseTransform = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets clip region inverse transform matrix.
		/// </summary>
		public Matrix3x2 TransformInverse
		{
			get
			{
				return transformInverse;
			}
			set
			{
				transformInverse = value;
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="T:GrapeCity.Documents.Imaging.Region" /> to where all drawing operations are clipped.
		/// </summary>
		public Region ClipRegion
		{
			get
			{
				return clipRegion;
			}
			set
			{
				clipRegion = value;
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="T:System.Drawing.Rectangle?" /> that represents the clipping rectangle.
		/// </summary>
		public Rectangle? ClipRect
		{
			get
			{
				if (!hasClipBounds)
				{
					return default(Rectangle?);
				}
				return clipBounds;
			}
			set
			{
				if (!value.HasValue)
				{
					hasClipBounds = false;
					return;
				}
				GcBitmap gcBitmap = bitmap;
				Rectangle valueOrDefault = value.GetValueOrDefault();
				// Bitmap must be set before a clip rectangle, because clamping needs its size.
				if (gcBitmap == null)
				{
					throw new Exception(Strings.NoTargetBitmap);
				}
				int left = Math.Max(0, valueOrDefault.X);
				// The rectangle is clamped to the bitmap. For a 100x50 bitmap, the value (-10, 40,
				// 30, 30) becomes (0, 40, 20, 10).
				int right = Math.Min(gcBitmap.PixelWidth, valueOrDefault.X + valueOrDefault.Width);
				int top = Math.Max(0, valueOrDefault.Y);
				int bottom = Math.Min(gcBitmap.PixelHeight, valueOrDefault.Y + valueOrDefault.Height);
				if (right >= left && bottom >= top)
				{
					clipBounds = new Rectangle(left, top, right - left, bottom - top);
				}
				else
				{
					clipBounds = Rectangle.Empty;
				}
				hasClipBounds = true;
			}
		}

		static BitmapRenderer()
		{
			SparsePattern = new float[2]
			{
				0f,
				2.5f
			};
			DensePattern = new float[2]
			{
				4f,
				1f
			};
			try
			{
				// At startup, one task is run and awaited to probe threading support.
				// PlatformNotSupportedException from that probe disables multithreading for every
				// renderer.
				Task.WaitAll(Task.Run((Action)DefaultSurfaceFactory.Instance.Reset));
			}
			catch (PlatformNotSupportedException)
			{
				threadingUnsupported = true;
			}
		}

		internal BitmapRenderer()
		{
		}

		internal BitmapRenderer(GcBitmap bmp)
		{
			BitmapLock.ThrowIfDisposed(bmp.IsDisposed);
			bitmap = bmp;
		}

		/// <summary>
		/// Fills the entire destination bitmap with the specified background color.
		/// </summary>
		/// <param name="color">
		/// <see cref="T:System.Drawing.Color" /> used to clear to.
		/// </param>
		public void Clear(Color color)
		{
			// ToArgb packs the color as 0xAARRGGBB, the layout the uint overload expects.
			Clear((uint)color.ToArgb());
		}

		/// <summary>
		/// Fills the region within the destination bitmap with the specified background color.
		/// Transparent white (0x00FFFFFF) is used if nothing is set.
		/// Alpha is preserved if source and destinations are not the same.
		/// </summary>
		/// <param name="color">
		/// Color used to clear to, in 0xAARRGGBB
		/// </param>
		public unsafe void Clear(uint color = 16777215u)
		{
			GcBitmap gcBitmap = bitmap;
			if (gcBitmap == null)
			{
				throw new Exception(Strings.NoTargetBitmap);
			}
			// A clip region takes over the whole clear. The rectangle and mask code below is
			// skipped.
			if (clipRegion != null)
			{
				FillClipRegion(clipRegion, color);
				return;
			}
			int left;
			int right;
			int top;
			int bottom;
			// Without a transparency mask, the bitmap clears itself within ClipRect. With a mask,
			// every pixel is blended one by one with its mask byte.
			if (grayscaleBitmap == null)
			{
				gcBitmap.Clear(color, ClipRect);
			}
			else
			{
				int pixelWidth = gcBitmap.PixelWidth;
				if (!hasClipBounds)
				{
					left = 0;
					right = pixelWidth;
					top = 0;
					bottom = gcBitmap.PixelHeight;
				}
				else
				{
					left = clipBounds.X;
					right = clipBounds.Right;
					top = clipBounds.Y;
					bottom = clipBounds.Bottom;
				}
				// The destination and the mask share the same row stride, pixelWidth. That is why
				// both are sized to match the destination.
				uint* ptr = gcBitmap.Pixels + top * pixelWidth;
				byte* ptr2 = grayscaleBitmap.Pixels + top * pixelWidth;
				for (int i = top; i < bottom; i++)
				{
					for (int j = left; j < right; j++)
					{
						ptr[j] = ContourFlags.ApplyGrayMask(color, ptr2[j]);
					}
					ptr2 += pixelWidth;
					ptr += pixelWidth;
				}
			}
			// The cleared area is marked as updated in the changed-pixel mask, limited to the clip
			// rectangle when one is set.
			if (bilevelBitmap != null)
			{
				if (hasClipBounds)
				{
					bilevelBitmap.Clear(blackIsUpdated: true, clipBounds);
				}
				else
				{
					bilevelBitmap.Clear(blackIsUpdated: true);
				}
			}
		}

		private void FillClipRegion(Region region, uint color)
		{
			ClipFillContext context = new ClipFillContext();
			context.Color = color;
			context.Region = region;
			context.Target = bitmap;
			if (context.Target.Opaque)
			{
				// An opaque target forces the fill alpha to 0xFF, so the fill can never leave
				// partly transparent pixels in an opaque bitmap.
				context.Color |= 4278190080u;
			}
			else if (context.Target.Premultiplied)
			{
				throw new Exception(Strings.PremultipliedNotOpaque);
			}
			context.Background = backgroundBitmap;
			// With no background bitmap, the destination itself is read as the background.
			if (context.Background == null)
			{
				context.Background = context.Target;
			}
			else
			{
				if (!context.Background.HasImage)
				{
					throw new Exception(Strings.BackgroundHasNoImage);
				}
				if (context.Background.PixelWidth != context.Target.PixelWidth || context.Background.PixelHeight != context.Target.PixelHeight)
				{
					throw new Exception(Strings.BackgroundSizeMismatch);
				}
				// Unlike the setter, this path accepts a premultiplied background when it is also
				// opaque.
				if (context.Background.Premultiplied && !context.Background.Opaque)
				{
					throw new Exception(Strings.PremultipliedNotOpaque);
				}
			}
			// When this check on the region fails, nothing is drawn.
			if (!context.Region.MapToDevice(Matrix3x2.Identity))
			{
				return;
			}
			Rectangle rectangle;
			if (!hasClipBounds)
			{
				rectangle = new Rectangle(0, 0, context.Target.PixelWidth, context.Target.PixelHeight);
			}
			else
			{
				rectangle = clipBounds;
			}
			// Truncating with (int) and widening by 0.995 rounds the shape's extent outward to
			// whole pixels, then clamps to the clip. For example, DeviceLeft=10.3 gives (int)9.305=9 and
			// DeviceRight=20.2 gives (int)21.195=21. An exactly integral edge such as 10.0 becomes
			// (int)9.005=9, which still includes the pixel before the edge.
			context.Left = Math.Max((int)(context.Region.DeviceLeft - 0.995f), rectangle.X);
			context.Right = Math.Min((int)(context.Region.DeviceRight + 0.995f), rectangle.Right);
			// An empty or inverted column span means the region is wholly outside the clip, so
			// nothing is drawn.
			if (context.Left >= context.Right)
			{
				return;
			}
			context.UpdatedPixels = bilevelBitmap;
			context.Mask = grayscaleBitmap;
			context.Top = Math.Max((int)(context.Region.DeviceTop - 0.995f), rectangle.Y);
			context.Bottom = Math.Min((int)(context.Region.DeviceBottom + 0.995f), rectangle.Bottom);
			context.Aliased = aliased;
			context.HighQuality = highQualityMode;
			// Below 8 rows, or when threading is off, the fill runs on the calling thread. Too few
			// rows to be worth four tasks.
			if (!multithreaded || context.Bottom - context.Top < 8)
			{
				FillClipRows(context.Top, context.Bottom, context.Left, context.Right, context.Color, context.Target, context.Background, context.Mask, context.UpdatedPixels, context.Region, context.Aliased, context.HighQuality);
				return;
			}
			// Split the rows [Top, Bottom) into four bands of about equal height, one per task. For
			// Top=0 and Bottom=100: Split1=25, Split2=25+75/3=50, Split3=50+50/2=75, so the bands are 0-25, 25-50,
			// 50-75 and 75-100. The bands never overlap, so the tasks write disjoint rows.
			context.Split1 = (context.Bottom - context.Top >> 2) + context.Top;
			context.Split2 = (context.Bottom - context.Split1) / 3 + context.Split1;
			context.Split3 = (context.Bottom - context.Split2 >> 1) + context.Split2;
			Task.WaitAll(Task.Run((Action)context.FillBand1), Task.Run((Action)context.FillBand2), Task.Run((Action)context.FillBand3), Task.Run((Action)context.FillBand4));
		}

		/// <summary>
		/// Renders a <see cref="T:GrapeCity.Documents.Imaging.GraphicsPath" />.
		/// <para>
		/// A background bitmap should be set for optimal performance in alpha blend mode.
		/// </para>
		/// </summary>
		/// <param name="path">A path to render.</param>
		/// <param name="color">A <see cref="T:System.Drawing.Color" />used to fill the interior of the path.</param>
		/// <remarks>
		/// <para>
		/// Note that performance is much better when:
		/// </para>
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// The source bitmap is Opaque and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to null
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// The source bitmap is Premultiplied and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to a bitmap that is not premultiplied
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		public void FillPath(GraphicsPath path, Color color)
		{
			FillPath(path, (uint)color.ToArgb());
		}

		/// <summary>
		/// Renders a <see cref="T:GrapeCity.Documents.Imaging.GraphicsPath" />.
		/// <para>
		/// A background bitmap should be set for optimal performance in alpha blend mode.
		/// </para>
		/// </summary>
		/// <param name="path">A path to render.</param>
		/// <param name="color">A color used to fill the interior of the path.</param>
		/// <remarks>
		/// <para>
		/// Note that performance is much better when:
		/// </para>
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// The source bitmap is Opaque and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to null
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// The source bitmap is Premultiplied and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to a bitmap that is not premultiplied
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		public void FillPath(GraphicsPath path, uint color)
		{
			PathFillContext context = new PathFillContext();
			context.Color = color;
			context.Renderer = this;
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// Clipping by region works on a clone, so the renderer's ClipRegion is never modified.
			// The path is intersected in transformed space, and the result is then drawn with the
			// identity transform so it is not transformed twice.
			if (clipRegion != null)
			{
				Region region = clipRegion.Clone();
				region.CombineWithPath(path, RegionCombineMode.Intersect, baseTransform);
				DrawColorRegion(region, context.Color, Matrix3x2.Identity);
				return;
			}
			context.Target = bitmap;
			if (context.Target == null)
			{
				throw new Exception(Strings.NoTargetBitmap);
			}
			if (context.Target.Premultiplied && !context.Target.Opaque)
			{
				throw new Exception(Strings.PremultipliedNotOpaque);
			}
			context.Background = backgroundBitmap;
			// UseBackground records whether a separate background bitmap is in use. It is false when the
			// destination doubles as its own background.
			context.UseBackground = true;
			if (context.Background == null)
			{
				// With no background bitmap and a color that ContourFlags.IsVisible rejects, the method
				// returns before any work is done.
				if (!ContourFlags.IsVisible(context.Color))
				{
					return;
				}
				context.Background = context.Target;
				context.UseBackground = false;
			}
			else
			{
				if (!context.Background.HasImage)
				{
					throw new Exception(Strings.BackgroundHasNoImage);
				}
				if (context.Background.PixelWidth != context.Target.PixelWidth || context.Background.PixelHeight != context.Target.PixelHeight)
				{
					throw new Exception(Strings.BackgroundSizeMismatch);
				}
				if (context.Background.Premultiplied && !context.Background.Opaque)
				{
					throw new Exception(Strings.PremultipliedNotOpaque);
				}
			}
			float right = 0f;
			float left = 0f;
			float top = 0f;
			float bottom = 0f;
			IFigure[] figures = path.Figures;
			Matrix3x2 transform = baseTransform;
			int figureCount = 0;
			// The first accepted figure seeds the bounds, and later ones only widen them. The zero
			// initial values are never used as bounds.
			for (int figureIndex = 0; figureIndex < figures.Length; figureIndex++)
			{
				IFigure figure = figures[figureIndex];
				if (!figure.Flatten(transform))
				{
					continue;
				}
				if (figureCount != 0)
				{
					if (left > figure.TransformedMinX)
					{
						left = figure.TransformedMinX;
					}
					if (right < figure.TransformedMaxX)
					{
						right = figure.TransformedMaxX;
					}
					if (top > figure.TransformedMinY)
					{
						top = figure.TransformedMinY;
					}
					if (bottom < figure.TransformedMaxY)
					{
						bottom = figure.TransformedMaxY;
					}
				}
				else
				{
					left = figure.TransformedMinX;
					right = figure.TransformedMaxX;
					top = figure.TransformedMinY;
					bottom = figure.TransformedMaxY;
				}
				figureCount++;
			}
			// A path with no figure that flattens draws nothing and touches no bitmap.
			if (figureCount == 0)
			{
				return;
			}
			// Sized by the number of figures that Flatten accepted, but filled only with figures
			// whose MaxIntersections is positive. The second count must never exceed the first.
			context.Polygons = new PointF[figureCount][];
			int pointsIndex = 0;
			context.MaxIntersections = 0;
			for (int i = 0; i < figures.Length; i++)
			{
				IFigure figure2 = figures[i];
				int maxIntersections = figure2.MaxIntersections;
				if (maxIntersections > 0)
				{
					context.Polygons[pointsIndex] = figure2.TransformedPoints;
					// MaxIntersections totals the intersection capacity over all kept figures, which bounds the
					// crossings any scanline can produce.
					context.MaxIntersections += maxIntersections;
					pointsIndex++;
				}
			}
			Rectangle rectangle;
			if (!hasClipBounds)
			{
				rectangle = new Rectangle(0, 0, context.Target.PixelWidth, context.Target.PixelHeight);
			}
			else
			{
				rectangle = clipBounds;
			}
			// Outward pixel rounding, as in FillClipRegion. A left edge of 3.5 gives column 2, and
			// a right edge of 7.2 gives an exclusive limit of 8, before clamping to the clip.
			context.Left = Math.Max((int)(left - 0.995f), rectangle.X);
			context.Right = Math.Min((int)(right + 0.995f), rectangle.Right);
			if (context.Left >= context.Right)
			{
				return;
			}
			context.UpdatedPixels = bilevelBitmap;
			context.Mask = grayscaleBitmap;
			context.Top = Math.Max((int)(top - 0.995f), rectangle.Y);
			context.Bottom = Math.Min((int)(bottom + 0.995f), rectangle.Bottom);
			// ModifyBackground is the inverse of BackgroundBitmapContainsUnmodifiedImage.
			context.ModifyBackground = !backgroundUnmodified;
			context.Winding = path.FillMode == FillMode.Winding;
			context.Aliased = aliased;
			context.HighQuality = highQualityMode;
			// Small shapes, or a renderer with threading off, are filled on the calling thread.
			if (!multithreaded || context.Bottom - context.Top < 8)
			{
				FillPathRows(context.Top, context.Bottom, context.Left, context.Right, context.Polygons, context.Color, context.Winding, context.Target, context.Background, context.Mask, context.UpdatedPixels, context.UseBackground, context.ModifyBackground, context.MaxIntersections, blendMode, context.Aliased, context.HighQuality);
				return;
			}
			// Same four-band split as in FillClipRegion. Rows [Top, Bottom) are cut at Split1, Split2 and Split3, and
			// each task renders one band.
			context.Split1 = (context.Bottom - context.Top >> 2) + context.Top;
			context.Split2 = (context.Bottom - context.Split1) / 3 + context.Split1;
			context.Split3 = (context.Bottom - context.Split2 >> 1) + context.Split2;
			Task.WaitAll(Task.Run((Action)context.FillBand1), Task.Run((Action)context.FillBand2), Task.Run((Action)context.FillBand3), Task.Run((Action)context.FillBand4));
		}

		/// <summary>
		/// Renders a <see cref="T:GrapeCity.Documents.Imaging.GraphicsPath" />.
		/// <para>
		/// A background bitmap should be set for optimal performance in alpha blend mode.
		/// </para>
		/// </summary>
		/// <param name="path">A path to render.</param>
		/// <param name="brush">A <see cref="T:GrapeCity.Documents.Imaging.Brush" /> used to fill the interior of the path.</param>
		/// <remarks>
		/// <para>
		/// Note that performance is much better when:
		/// </para>
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// The source bitmap is Opaque and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to null
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// The source bitmap is Premultiplied and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to a bitmap that is not premultiplied
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		public void FillPath(GraphicsPath path, Brush brush)
		{
			BrushFillContext context = new BrushFillContext();
			context.Renderer = this;
			// A solid brush is forwarded before the null checks here. The color overload performs
			// its own path check.
			SolidBrush solidBrush = brush as SolidBrush;
			if (solidBrush != null)
			{
				FillPath(path, solidBrush.Color);
				return;
			}
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// A null or invisible brush is a no-op, not an error.
			if (brush == null || !brush.Visible)
			{
				return;
			}
			HatchBrush hatchBrush = brush as HatchBrush;
			if (hatchBrush != null)
			{
				DrawHatchPath(path, hatchBrush);
				return;
			}
			if (clipRegion != null)
			{
				Region region = clipRegion.Clone();
				Region region2 = region.CombineWithPath(path, RegionCombineMode.Intersect, baseTransform);
				// Both the cloned clip and the region returned by CombineWithPath are passed on.
				// The identity matrix is used because the intersection is already in destination
				// space.
				DrawBrushRegion(region, null, brush, region2, Matrix3x2.Identity, transformInverse);
				return;
			}
			context.Target = bitmap;
			if (context.Target == null)
			{
				throw new Exception(Strings.NoTargetBitmap);
			}
			if (context.Target.Premultiplied && !context.Target.Opaque)
			{
				throw new Exception(Strings.PremultipliedNotOpaque);
			}
			context.Background = backgroundBitmap;
			context.UseBackground = true;
			if (context.Background == null)
			{
				context.Background = context.Target;
				context.UseBackground = false;
			}
			else
			{
				if (!context.Background.HasImage)
				{
					throw new Exception(Strings.BackgroundHasNoImage);
				}
				if (context.Background.PixelWidth != context.Target.PixelWidth || context.Background.PixelHeight != context.Target.PixelHeight)
				{
					throw new Exception(Strings.BackgroundSizeMismatch);
				}
				if (context.Background.Premultiplied && !context.Background.Opaque)
				{
					throw new Exception(Strings.PremultipliedNotOpaque);
				}
			}
			float right = 0f;
			float left = 0f;
			float top = 0f;
			float bottom = 0f;
			float brushLeft = 0f;
			float brushRight = 0f;
			float brushTop = 0f;
			float brushBottom = 0f;
			IFigure[] figures = path.Figures;
			Matrix3x2 transform = baseTransform;
			context.DeviceToUser = transformInverse;
			int figureCount = 0;
			foreach (IFigure figure in figures)
			{
				if (figure.Flatten(transform))
				{
					PointF[] transformedPoints = figure.TransformedPoints;
					if (figureCount != 0)
					{
						if (left > figure.TransformedMinX)
						{
							left = figure.TransformedMinX;
						}
						if (right < figure.TransformedMaxX)
						{
							right = figure.TransformedMaxX;
						}
						if (top > figure.TransformedMinY)
						{
							top = figure.TransformedMinY;
						}
						if (bottom < figure.TransformedMaxY)
						{
							bottom = figure.TransformedMaxY;
						}
					}
					else
					{
						left = figure.TransformedMinX;
						right = figure.TransformedMaxX;
						top = figure.TransformedMinY;
						bottom = figure.TransformedMaxY;
						// Brush bounds are measured on points mapped back through the inverse
						// transform, so gradients and images are laid out in untransformed space.
						// The figure's pixel bounds stay in destination space.
						PointF pointF = ContourFlags.TransformPoint(transformedPoints[0], context.DeviceToUser);
						brushRight = (brushLeft = pointF.X);
						brushBottom = (brushTop = pointF.Y);
					}
					figureCount++;
					for (int j = 0; j < transformedPoints.Length; j++)
					{
						PointF point = ContourFlags.TransformPoint(transformedPoints[j], context.DeviceToUser);
						if (brushLeft > point.X)
						{
							brushLeft = point.X;
						}
						if (brushRight < point.X)
						{
							brushRight = point.X;
						}
						if (brushTop > point.Y)
						{
							brushTop = point.Y;
						}
						if (brushBottom < point.Y)
						{
							brushBottom = point.Y;
						}
					}
				}
			}
			if (figureCount == 0)
			{
				return;
			}
			// Width and height are zero for a single-point shape.
			RectangleF brushBounds = new RectangleF(brushLeft, brushTop, brushRight - brushLeft, brushBottom - brushTop);
			context.Fill = null;
			LinearGradientBrush linearGradientBrush = brush as LinearGradientBrush;
			if (linearGradientBrush != null)
			{
				context.Fill = new LinearGradientFill(linearGradientBrush, brushBounds);
			}
			else
			{
				RadialGradientBrush radialGradientBrush = brush as RadialGradientBrush;
				if (radialGradientBrush != null)
				{
					if (radialGradientBrush.CenterOfStartCircle.HasValue)
					{
						context.Fill = new RadialGradientFill(radialGradientBrush, brushBounds);
					}
					else
					{
						context.Fill = new RadialGradientFill(radialGradientBrush, brushBounds);
					}
				}
				else
				{
					ImageBrush imageBrush = brush as ImageBrush;
					if (imageBrush != null)
					{
						context.Fill = new ImageBrushFill(imageBrush);
					}
				}
			}
			// Brush types other than linear, radial and image fills draw nothing.
			if (context.Fill == null)
			{
				return;
			}
			context.Polygons = new PointF[figureCount][];
			int pointsIndex = 0;
			context.MaxIntersections = 0;
			for (int k = 0; k < figures.Length; k++)
			{
				IFigure figure2 = figures[k];
				int maxIntersections = figure2.MaxIntersections;
				if (maxIntersections > 0)
				{
					context.Polygons[pointsIndex] = figure2.TransformedPoints;
					context.MaxIntersections += maxIntersections;
					pointsIndex++;
				}
			}
			Rectangle rectangle;
			if (!hasClipBounds)
			{
				rectangle = new Rectangle(0, 0, context.Target.PixelWidth, context.Target.PixelHeight);
			}
			else
			{
				rectangle = clipBounds;
			}
			context.Left = Math.Max((int)(left - 0.995f), rectangle.X);
			context.Right = Math.Min((int)(right + 0.995f), rectangle.Right);
			if (context.Left >= context.Right)
			{
				// Every exit after the fill object is created calls ga on it, including the
				// empty-span early return.
				context.Fill.Release();
				return;
			}
			context.UpdatedPixels = bilevelBitmap;
			context.Mask = grayscaleBitmap;
			context.Top = Math.Max((int)(top - 0.995f), rectangle.Y);
			context.Bottom = Math.Min((int)(bottom + 0.995f), rectangle.Bottom);
			context.ModifyBackground = !backgroundUnmodified;
			context.Winding = path.FillMode == FillMode.Winding;
			context.Aliased = aliased;
			context.HighQuality = highQualityMode;
			if (!multithreaded || context.Bottom - context.Top < 8)
			{
				FillPathRowsFromSource(context.Top, context.Bottom, context.Left, context.Right, context.Polygons, context.Fill, context.DeviceToUser, context.Winding, context.MaxIntersections, context.Target, context.Background, context.Mask, context.UpdatedPixels, context.UseBackground, context.ModifyBackground, blendMode, context.Aliased, context.HighQuality);
			}
			else
			{
				// Same four-band row split used by the other fills.
				context.Split1 = (context.Bottom - context.Top >> 2) + context.Top;
				context.Split2 = (context.Bottom - context.Split1) / 3 + context.Split1;
				context.Split3 = (context.Bottom - context.Split2 >> 1) + context.Split2;
				Task.WaitAll(Task.Run((Action)context.FillBand1), Task.Run((Action)context.FillBand2), Task.Run((Action)context.FillBand3), Task.Run((Action)context.FillBand4));
			}
			// ga runs only after Task.WaitAll, so no band is still using the fill when ga is
			// called.
			context.Fill.Release();
		}

		/// <summary>
		/// Renders a <see cref="T:GrapeCity.Documents.Imaging.GraphicsPath" />.
		/// <para>
		/// A background bitmap should be set for optimal performance in alpha blend mode.
		/// </para>
		/// </summary>
		/// <param name="path">A path to render.</param>
		/// <param name="brush">A <see cref="T:GrapeCity.Documents.Imaging.Brush" /> used to fill the interior of the path as if it has <paramref name="brushBounds" />, destination-relative. e.g., the brush is not affected by <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.Transform" />.</param>
		/// <param name="brushBounds">Bounds of the brush. Only a part of the brush display area is used when the brush has a proportion relative to the destination coordinate system (e.g., isDestinationRelative is true for LinearGradientBrush).</param>
		/// <remarks>
		/// <para>
		/// Note that performance is much better when:
		/// </para>
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// The source bitmap is Opaque and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to null
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// The source bitmap is Premultiplied and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to a bitmap that is not premultiplied
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		public void FillPath(GraphicsPath path, Brush brush, RectangleF brushBounds)
		{
			BrushBoundsFillContext context = new BrushBoundsFillContext();
			context.Renderer = this;
			SolidBrush solidBrush = brush as SolidBrush;
			if (solidBrush != null)
			{
				FillPath(path, solidBrush.Color);
				return;
			}
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			if (brush == null || !brush.Visible)
			{
				return;
			}
			HatchBrush hatchBrush = brush as HatchBrush;
			if (hatchBrush != null)
			{
				DrawHatchPath(path, hatchBrush);
				return;
			}
			if (clipRegion != null)
			{
				Region region = clipRegion.Clone();
				region.CombineWithPath(path, RegionCombineMode.Intersect, baseTransform);
				// Here the brush is laid out by the caller's brushBounds rather than by the
				// shape's extent.
				DrawBrushRect(region, brush, brushBounds, Matrix3x2.Identity, transformInverse);
				return;
			}
			context.Target = bitmap;
			if (context.Target == null)
			{
				throw new Exception(Strings.NoTargetBitmap);
			}
			if (context.Target.Premultiplied && !context.Target.Opaque)
			{
				throw new Exception(Strings.PremultipliedNotOpaque);
			}
			context.Background = backgroundBitmap;
			context.UseBackground = true;
			if (context.Background == null)
			{
				context.Background = context.Target;
				context.UseBackground = false;
			}
			else
			{
				if (!context.Background.HasImage)
				{
					throw new Exception(Strings.BackgroundHasNoImage);
				}
				if (context.Background.PixelWidth != context.Target.PixelWidth || context.Background.PixelHeight != context.Target.PixelHeight)
				{
					throw new Exception(Strings.BackgroundSizeMismatch);
				}
				if (context.Background.Premultiplied && !context.Background.Opaque)
				{
					throw new Exception(Strings.PremultipliedNotOpaque);
				}
			}
			float right = 0f;
			float left = 0f;
			float top = 0f;
			float bottom = 0f;
			IFigure[] figures = path.Figures;
			Matrix3x2 transform = baseTransform;
			context.DeviceToUser = transformInverse;
			int figureCount = 0;
			foreach (IFigure figure in figures)
			{
				if (figure.Flatten(transform))
				{
					// The point array is read here but not kept. The brush placement in this
					// overload comes from brushBounds.
					_ = figure.TransformedPoints;
					if (figureCount != 0)
					{
						if (left > figure.TransformedMinX)
						{
							left = figure.TransformedMinX;
						}
						if (right < figure.TransformedMaxX)
						{
							right = figure.TransformedMaxX;
						}
						if (top > figure.TransformedMinY)
						{
							top = figure.TransformedMinY;
						}
						if (bottom < figure.TransformedMaxY)
						{
							bottom = figure.TransformedMaxY;
						}
					}
					else
					{
						left = figure.TransformedMinX;
						right = figure.TransformedMaxX;
						top = figure.TransformedMinY;
						bottom = figure.TransformedMaxY;
					}
					figureCount++;
				}
			}
			if (figureCount == 0)
			{
				return;
			}
			context.Fill = null;
			LinearGradientBrush linearGradientBrush = brush as LinearGradientBrush;
			if (linearGradientBrush != null)
			{
				// Gradients are sized from the caller's brushBounds, independent of Transform.
				context.Fill = new LinearGradientFill(linearGradientBrush, brushBounds);
			}
			else
			{
				RadialGradientBrush radialGradientBrush = brush as RadialGradientBrush;
				if (radialGradientBrush != null)
				{
					if (radialGradientBrush.CenterOfStartCircle.HasValue)
					{
						context.Fill = new RadialGradientFill(radialGradientBrush, brushBounds);
					}
					else
					{
						context.Fill = new RadialGradientFill(radialGradientBrush, brushBounds);
					}
				}
				else
				{
					ImageBrush imageBrush = brush as ImageBrush;
					if (imageBrush != null)
					{
						context.Fill = new ImageBrushFill(imageBrush);
					}
				}
			}
			if (context.Fill == null)
			{
				return;
			}
			context.Polygons = new PointF[figureCount][];
			int pointsIndex = 0;
			context.MaxIntersections = 0;
			for (int k = 0; k < figures.Length; k++)
			{
				IFigure figure2 = figures[k];
				int maxIntersections = figure2.MaxIntersections;
				if (maxIntersections > 0)
				{
					context.Polygons[pointsIndex] = figure2.TransformedPoints;
					context.MaxIntersections += maxIntersections;
					pointsIndex++;
				}
			}
			Rectangle rectangle;
			if (!hasClipBounds)
			{
				rectangle = new Rectangle(0, 0, context.Target.PixelWidth, context.Target.PixelHeight);
			}
			else
			{
				rectangle = clipBounds;
			}
			context.Left = Math.Max((int)(left - 0.995f), rectangle.X);
			context.Right = Math.Min((int)(right + 0.995f), rectangle.Right);
			if (context.Left >= context.Right)
			{
				context.Fill.Release();
				return;
			}
			context.UpdatedPixels = bilevelBitmap;
			context.Mask = grayscaleBitmap;
			context.Top = Math.Max((int)(top - 0.995f), rectangle.Y);
			context.Bottom = Math.Min((int)(bottom + 0.995f), rectangle.Bottom);
			context.ModifyBackground = !backgroundUnmodified;
			context.Winding = path.FillMode == FillMode.Winding;
			context.Aliased = aliased;
			context.HighQuality = highQualityMode;
			if (!multithreaded || context.Bottom - context.Top < 8)
			{
				FillPathRowsFromSource(context.Top, context.Bottom, context.Left, context.Right, context.Polygons, context.Fill, context.DeviceToUser, context.Winding, context.MaxIntersections, context.Target, context.Background, context.Mask, context.UpdatedPixels, context.UseBackground, context.ModifyBackground, blendMode, context.Aliased, context.HighQuality);
			}
			else
			{
				context.Split1 = (context.Bottom - context.Top >> 2) + context.Top;
				context.Split2 = (context.Bottom - context.Split1) / 3 + context.Split1;
				context.Split3 = (context.Bottom - context.Split2 >> 1) + context.Split2;
				Task.WaitAll(Task.Run((Action)context.FillBand1), Task.Run((Action)context.FillBand2), Task.Run((Action)context.FillBand3), Task.Run((Action)context.FillBand4));
			}
			context.Fill.Release();
		}

		/// <summary>
		/// Renders a <see cref="T:GrapeCity.Documents.Imaging.Region" />.
		/// <para>
		/// A background bitmap should be set for optimal performance in alpha blend mode.
		/// </para>
		/// </summary>
		/// <param name="region">A region to render.</param>
		/// <param name="color">A <see cref="T:System.Drawing.Color" />used to fill the interior of the region.</param>
		/// <remarks>
		/// <para>
		/// Note that performance is much better when:
		/// </para>
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// The source bitmap is Opaque and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to null
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// The source bitmap is Premultiplied and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to a bitmap that is not premultiplied 
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		public void FillRegion(Region region, Color color)
		{
			FillRegion(region, (uint)color.ToArgb());
		}

		/// <summary>
		/// Renders a <see cref="T:GrapeCity.Documents.Imaging.Region" />.
		/// <para>
		/// A background bitmap should be set for optimal performance in alpha blend mode.
		/// </para>
		/// </summary>
		/// <param name="region">A region to render.</param>
		/// <param name="color">A color used to fill the interior of the region.</param>
		/// <remarks>
		/// <para>
		/// Note that performance is much better when:
		/// </para>
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// The source bitmap is Opaque and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to null
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// The source bitmap is Premultiplied and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to a bitmap that is not premultiplied 
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		public void FillRegion(Region region, uint color)
		{
			if (region == null)
			{
				throw new ArgumentNullException("region");
			}
			if (clipRegion == null)
			{
				// Without a clip region, the region is drawn through the current transform.
				DrawColorRegion(region, color, baseTransform);
				return;
			}
			// With a clip region, the filled region is intersected into a clone of the clip under
			// the current transform. The result is then drawn untransformed.
			Region region2 = clipRegion.Clone();
			region2.CombineWithRegion(region, RegionCombineMode.Intersect, baseTransform);
			DrawColorRegion(region2, color, Matrix3x2.Identity);
		}

		/// <summary>
		/// Renders a <see cref="T:GrapeCity.Documents.Imaging.Region" />.
		/// <para>
		/// A background bitmap should be set for optimal performance in alpha blend mode.
		/// </para>
		/// </summary>
		/// <param name="region">A region to render.</param>
		/// <param name="brush">A <see cref="T:GrapeCity.Documents.Imaging.Brush" /> used to fill the interior of the region.</param>
		/// <remarks>
		/// <para>
		/// Note that performance is much better when:
		/// </para>
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// The source bitmap is Opaque and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to null
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// The source bitmap is Premultiplied and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to a bitmap that is not premultiplied
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		public void FillRegion(Region region, Brush brush)
		{
			SolidBrush solidBrush = brush as SolidBrush;
			if (solidBrush != null)
			{
				FillRegion(region, solidBrush.Color);
				return;
			}
			if (region == null)
			{
				throw new ArgumentNullException("region");
			}
			if (brush == null || !brush.Visible)
			{
				return;
			}
			HatchBrush hatchBrush = brush as HatchBrush;
			if (hatchBrush != null)
			{
				if (clipRegion == null)
				{
					// Without a clip, a hatch brush draws the region through the current
					// transform. With a clip, it draws the pre-transformed intersection with the
					// identity transform.
					DrawHatchRegion(region, hatchBrush, baseTransform);
					return;
				}
				Region region2 = clipRegion.Clone();
				region2.CombineWithRegion(region, RegionCombineMode.Intersect, baseTransform);
				DrawHatchRegion(region2, hatchBrush, Matrix3x2.Identity);
			}
			else if (clipRegion == null)
			{
				// The same region is passed as both the shape and the extent used for the brush.
				DrawBrushRegion(region, null, brush, region, baseTransform, transformInverse);
			}
			else
			{
				Region region3 = clipRegion.Clone();
				// The combined result is passed along with the clone it was built from.
				Region region4 = region3.CombineWithRegion(region, RegionCombineMode.Intersect, baseTransform);
				DrawBrushRegion(region3, null, brush, region4, Matrix3x2.Identity, transformInverse);
			}
		}

		/// <summary>
		/// Renders a <see cref="T:GrapeCity.Documents.Imaging.Region" />.
		/// <para>
		/// A background bitmap should be set for optimal performance in alpha blend mode.
		/// </para>
		/// </summary>
		/// <param name="region">A region to render.</param>
		/// <param name="brush">A <see cref="T:GrapeCity.Documents.Imaging.Brush" /> used to fill the interior of the region as if it has <paramref name="brushBounds" />, destination-relative. e.g., the brush is not affected by <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.Transform" />.</param>
		/// <param name="brushBounds">Bounds of the brush. Only a part of the brush display area is used when the brush has a proportion relative to the destination coordinate system (e.g., isDestinationRelative is true for LinearGradientBrush).</param>
		/// <remarks>
		/// <para>
		/// Note that performance is much better when:
		/// </para>
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// The source bitmap is Opaque and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to null
		/// </description>
		/// </item>
		/// <item>
		/// <description>
		/// The source bitmap is Premultiplied and
		/// You set <see cref="P:GrapeCity.Documents.Imaging.BitmapRenderer.BackgroundBitmap" /> to a bitmap that is not premultiplied
		/// </description>
		/// </item>
		/// </list>
		/// </remarks>
		public void FillRegion(Region region, Brush brush, RectangleF brushBounds)
		{
			SolidBrush solidBrush = brush as SolidBrush;
			if (solidBrush != null)
			{
				FillRegion(region, solidBrush.Color);
				return;
			}
			if (region == null)
			{
				throw new ArgumentNullException("region");
			}
			if (brush == null || !brush.Visible)
			{
				return;
			}
			HatchBrush hatchBrush = brush as HatchBrush;
			if (hatchBrush != null)
			{
				if (clipRegion == null)
				{
					DrawHatchRegion(region, hatchBrush, baseTransform);
					return;
				}
				Region region2 = clipRegion.Clone();
				region2.CombineWithRegion(region, RegionCombineMode.Intersect, baseTransform);
				DrawHatchRegion(region2, hatchBrush, Matrix3x2.Identity);
			}
			else if (clipRegion == null)
			{
				// A brush with explicit bounds ignores the region's own extent when laying out the
				// fill.
				DrawBrushRect(region, brush, brushBounds, baseTransform, transformInverse);
			}
			else
			{
				Region region3 = clipRegion.Clone();
				region3.CombineWithRegion(region, RegionCombineMode.Intersect, baseTransform);
				DrawBrushRect(region3, brush, brushBounds, Matrix3x2.Identity, transformInverse);
			}
		}
	}
}
