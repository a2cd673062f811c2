/*
 * Fills device-space regions and paths into the target bitmap with a solid colour, a linear or
 * radial gradient, an image brush or a hatch brush. Each Draw method first checks the target and
 * the optional background bitmap. It then maps its geometry to device space and clamps the
 * resulting pixel box to the clip bounds or to the whole bitmap. The rows are handed to a
 * row-filling method, either in one call or as four row bands run on tasks that it waits for.
 * Static helpers write coverage samples for three or five sub-rows per pixel row and composite one
 * colour onto another through a blend function.
 */
using GrapeCity.Documents.Drawing;
namespace GrapeCity.Documents.Imaging {
	public partial class BitmapRenderer {
		// -- private instance methods

		private void DrawColorRegion(Region region, uint color, System.Numerics.Matrix3x2 transform) {
			// Solid-colour fill of a region. The target is checked before the background, so a
			// missing target throws NoTargetBitmap even when the background is also invalid. A
			// premultiplied bitmap is accepted only when it is opaque, and this holds for the
			// target and for any background.
			GcBitmap target = bitmap; // The target image
			if (target == null) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.NoTargetBitmap);
			}
			if (target.Premultiplied && !target.Opaque) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
			}

			// A background bitmap, when set, must have an image and exactly the target's pixel
			// width and height. useBackground records whether a separate background was given;
			// without one, the target itself is passed in its place.
			GcBitmap background = backgroundBitmap;
			bool useBackground = true;
			if (background == null) {
				// With no background bitmap, the target doubles as its own background. A colour
				// that IsVisible rejects is then skipped entirely before any work is done.
				if (!GrapeCity.Documents.Buffers.ContourFlags.IsVisible(color)) {
					return;
				}
				background = target;
				useBackground = false;
			}
			else {
				if (!background.HasImage) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundHasNoImage);
				}
				if ((background.PixelWidth != target.PixelWidth) || (background.PixelHeight != target.PixelHeight)) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundSizeMismatch);
				}
				if (background.Premultiplied && !background.Opaque) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
				}
			}

			Region transformed = region;
			// MapToDevice returns false when nothing remains after mapping with transform, and the
			// call then ends without touching any pixel.
			if (!transformed.MapToDevice(transform)) {
				return; // Empty transformed result
			}

			// Without clip bounds the whole bitmap is the limit; otherwise clipBounds is used as
			// given.
			System.Drawing.Rectangle bounds;
			if (!hasClipBounds) {
				bounds = new System.Drawing.Rectangle(0, 0, target.PixelWidth, target.PixelHeight);
			}
			else {
				bounds = clipBounds;
			}
			// The fractional device edges are pushed outward by almost a pixel before truncation,
			// then clamped to the limit. Example: DeviceLeft 10.3 gives (int)9.305 = 9 and
			// DeviceRight 20.2 gives (int)21.195 = 21, so columns 9 up to 21 are handed on.
			int left = System.Math.Max((int)(transformed.DeviceLeft - 0.995f), bounds.X); // Left
			int right = System.Math.Min((int)(transformed.DeviceRight + 0.995f), bounds.Right); // Right
			// A region lying wholly outside the limit, or with no width, leaves left >= right and
			// ends the call before any row work.
			if (left >= right) {
				return; // Empty area to be processed
			}
			BilevelBitmap bilevel = bilevelBitmap;

			GrayscaleBitmap grayscale = grayscaleBitmap;
			// Rows get the same outward widening and clamping as columns.
			int top = System.Math.Max((int)(transformed.DeviceTop - 0.995f), bounds.Y); // Top
			int bottom = System.Math.Min((int)(transformed.DeviceBottom + 0.995f), bounds.Bottom); // Bottom
			bool modifyBackground = !backgroundUnmodified;
			bool isAliased = aliased;
			bool isHighQuality = highQualityMode;
			// With multithreading on and at least 8 rows, the rows are cut into four consecutive
			// ranges, each starting where the previous one ends. Example: top 0 and bottom 100
			// give splits 25, 50 and 75; top 0 and bottom 10 give 2, 4 and 7, which are bands of
			// 2, 2, 3 and 3 rows. The 8-row minimum gives every band at least 2 rows.
			if (multithreaded && ((bottom - top) >= 8)) {
				int split1 = ((bottom - top) >> 2) + top;
				int split2 = ((bottom - split1) / 3) + split1;
				int split3 = ((bottom - split2) >> 1) + split2;
				// Split into 4 processings
				System.Threading.Tasks.Task.WaitAll(new System.Threading.Tasks.Task[] { System.Threading.Tasks.Task.Run(delegate () {
					// Each task fills one band with the same local values. WaitAll blocks until
					// all four have finished, so the method returns only after every band is done;
					// an exception thrown in a band surfaces from WaitAll as an
					// AggregateException.
					FillRegionRows(top, split1, left, right, color, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRows(split1, split2, left, right, color, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRows(split2, split3, left, right, color, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRows(split3, bottom, left, right, color, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);})});
			}
			else {
				// Process normally
				FillRegionRows(top, bottom, left, right, color, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);
			}
		}

		private void DrawBrushRegion(Region region, GrapeCity.Documents.Buffers.FillSource fillSource, GrapeCity.Documents.Drawing.Brush brush, Region brushRegion, System.Numerics.Matrix3x2 transform, System.Numerics.Matrix3x2 fillTransform) {
			// Gradient or image fill of a region. A given fillSource is used as is; otherwise a
			// fill is built from brush, with its bounds taken from brushRegion. The checks on the
			// target and background match DrawColorRegion, but there is no IsVisible early exit
			// here.
			GcBitmap target = bitmap; // The target image
			if (target == null) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.NoTargetBitmap);
			}
			if (!target.Opaque && target.Premultiplied) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
			}

			GcBitmap background = backgroundBitmap;
			bool useBackground = true;
			if (background == null) {
				background = target;
				useBackground = false;
			}
			else {
				if (!background.HasImage) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundHasNoImage);
				}
				if ((background.PixelWidth != target.PixelWidth) || (background.PixelHeight != target.PixelHeight)) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundSizeMismatch);
				}
				if (background.Premultiplied && !background.Opaque) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
				}
			}

			Region transformed = region;
			// MapToDeviceAndFill takes fillTransform as well as transform. The same fillTransform
			// is also passed to every row-filling call below.
			if (!transformed.MapToDeviceAndFill(transform, fillTransform)) {
				return; // Empty transformed result
			}

			// From here on the fill, whether passed in or built below, is released by this method
			// before its later returns. A fillSource handed in by the caller is therefore released
			// here too.
			GrapeCity.Documents.Buffers.FillSource fill = fillSource;
			if (fill == null) {
				System.Drawing.RectangleF brushBounds = System.Drawing.RectangleF.Empty;
				// The brush bounds stay empty when FillBoundsEmpty is set on the brush region.
				if (!brushRegion.FillBoundsEmpty) {
					// Example: FillLeft 10, FillTop 5, FillRight 30 and FillBottom 25 give a
					// rectangle at (10, 5) that is 20 wide and 20 high.
					float brushLeft = brushRegion.FillLeft;
					float brushTop = brushRegion.FillTop;
					brushBounds = new System.Drawing.RectangleF(brushLeft, brushTop, brushRegion.FillRight - brushLeft, brushRegion.FillBottom - brushTop);
				}
				// The brush type picks the fill, tested in this order: LinearGradientBrush,
				// RadialGradientBrush, then ImageBrush. The two gradient fills receive
				// brushBounds; the image fill does not.
				GrapeCity.Documents.Drawing.LinearGradientBrush linearBrush = brush as GrapeCity.Documents.Drawing.LinearGradientBrush;
				if (linearBrush != null) {
					fill = new GrapeCity.Documents.Buffers.LinearGradientFill(linearBrush, brushBounds);
				}
				else {
					GrapeCity.Documents.Drawing.RadialGradientBrush radialBrush = brush as GrapeCity.Documents.Drawing.RadialGradientBrush;
					if (radialBrush != null) {
						if (radialBrush.CenterOfStartCircle.HasValue) {
							fill = new GrapeCity.Documents.Buffers.RadialGradientFill(radialBrush, brushBounds);
						}
						else {
							fill = new GrapeCity.Documents.Buffers.RadialGradientFill(radialBrush, brushBounds);
						}
					}
					else {
						GrapeCity.Documents.Drawing.ImageBrush imageBrush = brush as GrapeCity.Documents.Drawing.ImageBrush;
						if (imageBrush != null) {
							fill = new GrapeCity.Documents.Buffers.ImageBrushFill(imageBrush);
						}
					}
				}
				// Any other brush type leaves fill null, and the call returns without drawing;
				// there is nothing to release.
				if (fill == null) {
					return;
				}
			}

			System.Drawing.Rectangle bounds;
			if (!hasClipBounds) {
				bounds = new System.Drawing.Rectangle(0, 0, target.PixelWidth, target.PixelHeight);
			}
			else {
				bounds = clipBounds;
			}
			int left = System.Math.Max((int)(transformed.DeviceLeft - 0.995f), bounds.X); // Left
			int right = System.Math.Min((int)(transformed.DeviceRight + 0.995f), bounds.Right); // Right
			// A fill exists by this point, so this early exit releases it just as the end of the
			// method does.
			if (left >= right) {
				fill.Release();
				return; // Empty area to be processed
			}
			BilevelBitmap bilevel = bilevelBitmap;

			GrayscaleBitmap grayscale = grayscaleBitmap;
			int top = System.Math.Max((int)(transformed.DeviceTop - 0.995f), bounds.Y); // Top
			int bottom = System.Math.Min((int)(transformed.DeviceBottom + 0.995f), bounds.Bottom); // Bottom
			bool modifyBackground = !backgroundUnmodified;
			bool isAliased = aliased;
			bool isHighQuality = highQualityMode;
			if (multithreaded && ((bottom - top) >= 8)) {
				int split1 = ((bottom - top) >> 2) + top;
				int split2 = ((bottom - split1) / 3) + split1;
				int split3 = ((bottom - split2) >> 1) + split2;
				System.Threading.Tasks.Task.WaitAll(new System.Threading.Tasks.Task[] { System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsFromSource(top, split1, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsFromSource(split1, split2, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsFromSource(split2, split3, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsFromSource(split3, bottom, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);})});
			}
			else {
				// Process normally
				FillRegionRowsFromSource(top, bottom, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);
			}
			// Release runs after WaitAll has returned, so no band is still using the fill when it
			// is released.
			fill.Release();
		}

		private void DrawBrushRect(Region region, GrapeCity.Documents.Drawing.Brush brush, System.Drawing.RectangleF brushBounds, System.Numerics.Matrix3x2 transform, System.Numerics.Matrix3x2 fillTransform) {
			// Follows the same flow as DrawBrushRegion, with two differences: the fill is always
			// built here from brush, and its gradient bounds come straight from brushBounds
			// instead of a brush region.
			GcBitmap target = bitmap; // The target image
			if (target == null) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.NoTargetBitmap);
			}
			if (!target.Opaque && target.Premultiplied) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
			}

			GcBitmap background = backgroundBitmap;
			bool useBackground = true;
			if (background == null) {
				background = target;
				useBackground = false;
			}
			else {
				if (!background.HasImage) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundHasNoImage);
				}
				if ((background.PixelWidth != target.PixelWidth) || (background.PixelHeight != target.PixelHeight)) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundSizeMismatch);
				}
				if (background.Premultiplied && !background.Opaque) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
				}
			}

			Region transformed = region;
			if (!transformed.MapToDeviceAndFill(transform, fillTransform)) {
				return; // Empty transformed result
			}

			// fill stays null for a brush that is not one of the three handled types. The call
			// then returns at the check below, before the clip bounds are computed.
			GrapeCity.Documents.Buffers.FillSource fill = null;
			GrapeCity.Documents.Drawing.LinearGradientBrush linearBrush = brush as GrapeCity.Documents.Drawing.LinearGradientBrush;
			if (linearBrush != null) {
				fill = new GrapeCity.Documents.Buffers.LinearGradientFill(linearBrush, brushBounds);
			}
			else {
				GrapeCity.Documents.Drawing.RadialGradientBrush radialBrush = brush as GrapeCity.Documents.Drawing.RadialGradientBrush;
				if (radialBrush != null) {
					if (radialBrush.CenterOfStartCircle.HasValue) {
						fill = new GrapeCity.Documents.Buffers.RadialGradientFill(radialBrush, brushBounds);
					}
					else {
						fill = new GrapeCity.Documents.Buffers.RadialGradientFill(radialBrush, brushBounds);
					}
				}
				else {
					GrapeCity.Documents.Drawing.ImageBrush imageBrush = brush as GrapeCity.Documents.Drawing.ImageBrush;
					if (imageBrush != null) {
						fill = new GrapeCity.Documents.Buffers.ImageBrushFill(imageBrush);
					}
				}
			}
			if (fill == null) {
				return;
			}

			System.Drawing.Rectangle bounds;
			if (!hasClipBounds) {
				bounds = new System.Drawing.Rectangle(0, 0, target.PixelWidth, target.PixelHeight);
			}
			else {
				bounds = clipBounds;
			}
			int left = System.Math.Max((int)(transformed.DeviceLeft - 0.995f), bounds.X); // Left
			int right = System.Math.Min((int)(transformed.DeviceRight + 0.995f), bounds.Right); // Right
			// The fill built above is released on this empty-width exit as well as at the end.
			if (left >= right) {
				fill.Release();
				return; // Empty area to be processed
			}
			BilevelBitmap bilevel = bilevelBitmap;

			GrayscaleBitmap grayscale = grayscaleBitmap;
			int top = System.Math.Max((int)(transformed.DeviceTop - 0.995f), bounds.Y); // Top
			int bottom = System.Math.Min((int)(transformed.DeviceBottom + 0.995f), bounds.Bottom); // Bottom
			bool modifyBackground = !backgroundUnmodified;
			bool isAliased = aliased;
			bool isHighQuality = highQualityMode;
			if (multithreaded && ((bottom - top) >= 8)) {
				int split1 = ((bottom - top) >> 2) + top;
				int split2 = ((bottom - split1) / 3) + split1;
				int split3 = ((bottom - split2) >> 1) + split2;
				System.Threading.Tasks.Task.WaitAll(new System.Threading.Tasks.Task[] { System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsFromSource(top, split1, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsFromSource(split1, split2, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsFromSource(split2, split3, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsFromSource(split3, bottom, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);})});
			}
			else {
				// Process normally
				FillRegionRowsFromSource(top, bottom, left, right, fill, fillTransform, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);
			}
			// Released only after all bands have finished.
			fill.Release();
		}

		private void DrawHatchPath(GraphicsPath path, GrapeCity.Documents.Drawing.HatchBrush brush) {
			// With a clip region set, a clone of it is intersected with the path under
			// baseTransform and drawn through DrawHatchRegion with an identity matrix.
			// baseTransform goes only into the combine step. Cloning leaves clipRegion itself
			// unchanged for later draws.
			if (clipRegion != null) {
				Region clipped = clipRegion.Clone();
				clipped.CombineWithPath(path, RegionCombineMode.Intersect, baseTransform);
				DrawHatchRegion(clipped, brush, System.Numerics.Matrix3x2.Identity);
				return;
			}

			// These target and background checks run only on the unclipped route; the clipped
			// route gets the same checks inside DrawHatchRegion.
			GcBitmap target = bitmap; // The target image
			if (target == null) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.NoTargetBitmap);
			}
			if (target.Premultiplied && !target.Opaque) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
			}

			GcBitmap background = backgroundBitmap;
			bool useBackground = true;
			if (background == null) {
				background = target;
				useBackground = false;
			}
			else {
				if (!background.HasImage) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundHasNoImage);
				}
				if ((background.PixelWidth != target.PixelWidth) || (background.PixelHeight != target.PixelHeight)) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundSizeMismatch);
				}
				if (background.Premultiplied && !background.Opaque) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
				}
			}

			float minX = default;
			float maxX = default;
			float minY = default;
			float maxY = default;
			IFigure[] figures = path.Figures;
			System.Numerics.Matrix3x2 transform = baseTransform;
			// Each figure is flattened under baseTransform. The first one whose Flatten succeeds
			// (figureCount still 0) sets the four bounds, and each later success widens them.
			// Figures whose Flatten returns false add nothing. Example: figures spanning x 2..8
			// and x 5..12 give minX 2 and maxX 12.
			int figureCount = 0;
			int index;
			for (index = 0; index < figures.Length; index++) {
				IFigure figure = figures[index];
				if (figure.Flatten(transform)) {
					if (figureCount != 0) {
						if (minX > figure.TransformedMinX) {
							minX = figure.TransformedMinX;
						}
						if (maxX < figure.TransformedMaxX) {
							maxX = figure.TransformedMaxX;
						}
						if (minY > figure.TransformedMinY) {
							minY = figure.TransformedMinY;
						}
						if (maxY < figure.TransformedMaxY) {
							maxY = figure.TransformedMaxY;
						}
					}
					else {
						minX = figure.TransformedMinX;
						maxX = figure.TransformedMaxX;
						minY = figure.TransformedMinY;
						maxY = figure.TransformedMaxY;
					}
					figureCount++;
				}
			}
			if (figureCount == 0) {
				return; // Empty transformed result
			}

			// points has one slot per flattened figure. It is filled in figure order with the
			// transformed point arrays of figures whose MaxIntersections is above zero.
			// intersections is the sum of those maxima and is passed to the row filler.
			System.Drawing.PointF[][] points = new System.Drawing.PointF[figureCount][];
			int pointIndex = 0;
			int intersections = 0;
			for (index = 0; index < figures.Length; index++) {
				IFigure figure = figures[index];
				int maxIntersections = figure.MaxIntersections;
				if (maxIntersections > 0) {
					points[pointIndex] = figure.TransformedPoints;
					intersections += maxIntersections;
					pointIndex++;
				}
			}

			System.Drawing.Rectangle bounds;
			if (!hasClipBounds) {
				bounds = new System.Drawing.Rectangle(0, 0, target.PixelWidth, target.PixelHeight);
			}
			else {
				bounds = clipBounds;
			}
			// Columns and rows come from the union box, with the same outward widening and
			// clamping used for regions.
			int left = System.Math.Max((int)(minX - 0.995f), bounds.X); // Left
			int right = System.Math.Min((int)(maxX + 0.995f), bounds.Right); // Right
			if (left >= right) {
				return; // Empty area to be processed
			}
			BilevelBitmap bilevel = bilevelBitmap;

			GrayscaleBitmap grayscale = grayscaleBitmap;
			int top = System.Math.Max((int)(minY - 0.995f), bounds.Y); // Top
			int bottom = System.Math.Min((int)(maxY + 0.995f), bounds.Bottom); // Bottom
			// A HatchBrushFill is created only after the empty-width exit, so an empty area builds
			// no fill.
			GrapeCity.Documents.Buffers.HatchBrushFill fill = new GrapeCity.Documents.Buffers.HatchBrushFill(brush);
			bool modifyBackground = !backgroundUnmodified;
			bool winding = (path.FillMode == GrapeCity.Documents.Drawing.FillMode.Winding); // Is FillMode Winding?
			bool isAliased = aliased;
			bool isHighQuality = highQualityMode;
			// The bands use the same four-way split as DrawColorRegion. All four share one points
			// array, one fill and one intersections count, and run FillPathRowsDeviceFill with the
			// winding flag.
			if (multithreaded && ((bottom - top) >= 8)) {
				int split1 = ((bottom - top) >> 2) + top;
				int split2 = ((bottom - split1) / 3) + split1;
				int split3 = ((bottom - split2) >> 1) + split2;
				// Split into 4 processings
				System.Threading.Tasks.Task.WaitAll(new System.Threading.Tasks.Task[] { System.Threading.Tasks.Task.Run(delegate () {
					FillPathRowsDeviceFill(top, split1, left, right, points, fill, winding, target, background, grayscale, bilevel, useBackground, modifyBackground, intersections, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillPathRowsDeviceFill(split1, split2, left, right, points, fill, winding, target, background, grayscale, bilevel, useBackground, modifyBackground, intersections, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillPathRowsDeviceFill(split2, split3, left, right, points, fill, winding, target, background, grayscale, bilevel, useBackground, modifyBackground, intersections, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillPathRowsDeviceFill(split3, bottom, left, right, points, fill, winding, target, background, grayscale, bilevel, useBackground, modifyBackground, intersections, blendMode, isAliased, isHighQuality);})});
			}
			else {
				// Process normally
				FillPathRowsDeviceFill(top, bottom, left, right, points, fill, winding, target, background, grayscale, bilevel, useBackground, modifyBackground, intersections, blendMode, isAliased, isHighQuality);
			}
		}

		private void DrawHatchRegion(Region region, GrapeCity.Documents.Drawing.HatchBrush brush, System.Numerics.Matrix3x2 transform) {
			// Hatch fill of a region. It uses the same checks, mapping, clamping and banding as
			// DrawColorRegion. The rows go to FillRegionRowsDeviceFill with a HatchBrushFill, and
			// there is no IsVisible early exit.
			GcBitmap target = bitmap; // The target image
			if (target == null) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.NoTargetBitmap);
			}
			if (target.Premultiplied && !target.Opaque) {
				throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
			}

			GcBitmap background = backgroundBitmap;
			bool useBackground = true;
			if (background == null) {
				background = target;
				useBackground = false;
			}
			else {
				if (!background.HasImage) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundHasNoImage);
				}
				if ((background.PixelWidth != target.PixelWidth) || (background.PixelHeight != target.PixelHeight)) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.BackgroundSizeMismatch);
				}
				if (background.Premultiplied && !background.Opaque) {
					throw new System.Exception(GrapeCity.Documents.Imaging.Localization.Strings.PremultipliedNotOpaque);
				}
			}

			Region transformed = region;
			if (!transformed.MapToDevice(transform)) {
				return; // Empty transformed result
			}

			System.Drawing.Rectangle bounds;
			if (!hasClipBounds) {
				bounds = new System.Drawing.Rectangle(0, 0, target.PixelWidth, target.PixelHeight);
			}
			else {
				bounds = clipBounds;
			}
			int left = System.Math.Max((int)(transformed.DeviceLeft - 0.995f), bounds.X); // Left
			int right = System.Math.Min((int)(transformed.DeviceRight + 0.995f), bounds.Right); // Right
			if (left >= right) {
				return; // Empty area to be processed
			}
			BilevelBitmap bilevel = bilevelBitmap;

			GrayscaleBitmap grayscale = grayscaleBitmap;
			int top = System.Math.Max((int)(transformed.DeviceTop - 0.995f), bounds.Y); // Top
			int bottom = System.Math.Min((int)(transformed.DeviceBottom + 0.995f), bounds.Bottom); // Bottom
			// The fill is built after the empty-width exit, so an empty area builds none.
			GrapeCity.Documents.Buffers.HatchBrushFill fill = new GrapeCity.Documents.Buffers.HatchBrushFill(brush);
			bool modifyBackground = !backgroundUnmodified;
			bool isAliased = aliased;
			bool isHighQuality = highQualityMode;
			if (multithreaded && ((bottom - top) >= 8)) {
				int split1 = ((bottom - top) >> 2) + top;
				int split2 = ((bottom - split1) / 3) + split1;
				int split3 = ((bottom - split2) >> 1) + split2;
				// Split into 4 processings
				System.Threading.Tasks.Task.WaitAll(new System.Threading.Tasks.Task[] { System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsDeviceFill(top, split1, left, right, fill, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsDeviceFill(split1, split2, left, right, fill, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsDeviceFill(split2, split3, left, right, fill, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);}), System.Threading.Tasks.Task.Run(delegate () {
					FillRegionRowsDeviceFill(split3, bottom, left, right, fill, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);})});
			}
			else {
				// Process normally
				FillRegionRowsDeviceFill(top, bottom, left, right, fill, target, background, grayscale, bilevel, useBackground, modifyBackground, transformed, blendMode, isAliased, isHighQuality);
			}
		}

		// -- private static methods

		private static unsafe void WriteSubpixelRows3(Region.ScanlineSpans spans, byte* row1, byte* row2, byte* row3, int offset, float y, float clipLeft, float clipRight) {
			// Samples the region's spans at three heights inside pixel row y: 1/6, 1/2 and 5/6,
			// the centres of three equal sub-rows. Each height goes into its own byte row. Edges
			// arrive in start/end pairs already limited to clipLeft..clipRight. Each edge is
			// scaled by 3 into subpixel columns and rounded, and offset is the subpixel column
			// where each row buffer begins. Example: edges 2.4 and 4.1 give start (int)7.7 = 7 and
			// end (int)12.8 = 12, so a span of 5 bytes at row1 + 7 - offset is filled.
			float[] edges;
			int count = spans.GetEdges(out edges, (y + (1.0f / 6.0f)), clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 3) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row1 + (start - offset), ((int)((edges[index + 1] * 3) + 0.5f)) - start, true);
			}

			// The middle sample at y + 0.5 feeds row2, using the same scaling and rounding.
			count = spans.GetEdges(out edges, (y + 0.5f), clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 3) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row2 + (start - offset), ((int)((edges[index + 1] * 3) + 0.5f)) - start, true);
			}

			// The lowest sample at y + 5/6 feeds row3.
			count = spans.GetEdges(out edges, (y + (5.0f / 6.0f)), clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 3) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row3 + (start - offset), ((int)((edges[index + 1] * 3) + 0.5f)) - start, true);
			}
		}

		private static unsafe void WriteSubpixelRows3Sampled(float[] edges, byte* row1, byte* row2, byte* row3, int offset, System.Drawing.PointF[][] points, bool[] flags, bool useFlags, float y, float clipLeft, float clipRight) {
			// Works on raw contour points instead of a region. FindCrossings writes the crossings
			// of each sample height into the caller's edges buffer and returns their count;
			// FindCrossingsFlagged does the same with flags when useFlags is set. ClipSpans then
			// trims the crossings to clipLeft..clipRight and returns the new count. The one buffer
			// is reused for all three heights, so after the call it holds the crossings of the
			// last one.
			int count = useFlags ? GrapeCity.Documents.Buffers.ContourFlags.FindCrossingsFlagged(points, edges, flags, (y + (1.0f / 6.0f))) : GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(points, edges, (y + (1.0f / 6.0f)));
			count = GrapeCity.Documents.Buffers.ContourFlags.ClipSpans(edges, count, clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 3) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row1 + (start - offset), ((int)((edges[index + 1] * 3) + 0.5f)) - start, true);
			}

			// The middle sample again overwrites edges before filling row2.
			count = useFlags ? GrapeCity.Documents.Buffers.ContourFlags.FindCrossingsFlagged(points, edges, flags, (y + 0.5f)) : GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(points, edges, (y + 0.5f));
			count = GrapeCity.Documents.Buffers.ContourFlags.ClipSpans(edges, count, clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 3) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row2 + (start - offset), ((int)((edges[index + 1] * 3) + 0.5f)) - start, true);
			}

			// The last sample at y + 5/6 fills row3 with the same scaling by 3.
			count = useFlags ? GrapeCity.Documents.Buffers.ContourFlags.FindCrossingsFlagged(points, edges, flags, (y + (5.0f / 6.0f))) : GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(points, edges, (y + (5.0f / 6.0f)));
			count = GrapeCity.Documents.Buffers.ContourFlags.ClipSpans(edges, count, clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 3) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row3 + (start - offset), ((int)((edges[index + 1] * 3) + 0.5f)) - start, true);
			}
		}

		private static unsafe void WriteSubpixelRows5(Region.ScanlineSpans spans, byte* row1, byte* row2, byte* row3, byte* row4, byte* row5, int offset, float y, float clipLeft, float clipRight) {
			float[] edges;
			// Five sample heights at 0.1, 0.3, 0.5, 0.7 and 0.9, the centres of five equal
			// sub-rows, with edges scaled by 5. Example: an edge pair 2.4 and 4.2 gives start
			// (int)12.5 = 12 and end (int)21.5 = 21, a span of 9 bytes in row1.
			int count = spans.GetEdges(out edges, (y + 0.1f), clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row1 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}

			count = spans.GetEdges(out edges, (y + 0.3f), clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row2 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}

			// The centre sample at y + 0.5 goes to row3, the middle of the five rows.
			count = spans.GetEdges(out edges, (y + 0.5f), clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row3 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}

			count = spans.GetEdges(out edges, (y + 0.7f), clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row4 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}

			count = spans.GetEdges(out edges, (y + 0.9f), clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row5 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}
		}

		private static unsafe void WriteSubpixelRows5Sampled(float[] edges, byte* row1, byte* row2, byte* row3, byte* row4, byte* row5, int offset, System.Drawing.PointF[][] points, bool[] flags, bool useFlags, float y, float clipLeft, float clipRight) {
			// This is the point-based form of the five-row sampler. Each height runs the crossing
			// search, then ClipSpans, then the fill. The caller's edges buffer is overwritten at
			// every height.
			int count = useFlags ? GrapeCity.Documents.Buffers.ContourFlags.FindCrossingsFlagged(points, edges, flags, (y + 0.1f)) : GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(points, edges, (y + 0.1f));
			count = GrapeCity.Documents.Buffers.ContourFlags.ClipSpans(edges, count, clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row1 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}

			count = useFlags ? GrapeCity.Documents.Buffers.ContourFlags.FindCrossingsFlagged(points, edges, flags, (y + 0.3f)) : GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(points, edges, (y + 0.3f));
			count = GrapeCity.Documents.Buffers.ContourFlags.ClipSpans(edges, count, clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row2 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}

			// The centre height, y + 0.5, fills row3.
			count = useFlags ? GrapeCity.Documents.Buffers.ContourFlags.FindCrossingsFlagged(points, edges, flags, (y + 0.5f)) : GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(points, edges, (y + 0.5f));
			count = GrapeCity.Documents.Buffers.ContourFlags.ClipSpans(edges, count, clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row3 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}

			count = useFlags ? GrapeCity.Documents.Buffers.ContourFlags.FindCrossingsFlagged(points, edges, flags, (y + 0.7f)) : GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(points, edges, (y + 0.7f));
			count = GrapeCity.Documents.Buffers.ContourFlags.ClipSpans(edges, count, clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row4 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}

			// The last height, y + 0.9, fills row5.
			count = useFlags ? GrapeCity.Documents.Buffers.ContourFlags.FindCrossingsFlagged(points, edges, flags, (y + 0.9f)) : GrapeCity.Documents.Buffers.ContourFlags.FindCrossings(points, edges, (y + 0.9f));
			count = GrapeCity.Documents.Buffers.ContourFlags.ClipSpans(edges, count, clipLeft, clipRight);
			for (int index = 0; index < count; index += 2) {
				int start = (int)((edges[index] * 5) + 0.5f);
				GrapeCity.Documents.Buffers.ContourFlags.FillBytes(row5 + (start - offset), ((int)((edges[index + 1] * 5) + 0.5f)) - start, true);
			}
		}

		private static uint BlendPixelWithAlpha(uint destination, uint source, bool opaque, GrapeCity.Documents.Buffers.ContourFlags.BlendFunction blend, float alpha) {
			// Composites exactly as BlendPixel does, except that the source alpha is first
			// multiplied by alpha. Example: a source alpha of 0.8 with alpha 0.5 is composited as
			// 0.4.
			if (opaque) {
				destination |= 4278190080; // ALPHA
			}
			float srcAlpha; float src1; float src2; float src3;
			GrapeCity.Documents.Buffers.ContourFlags.SplitColor(source, out srcAlpha, out src1, out src2, out src3);
			// Scaling happens after SplitColor and before any weights are formed, so both the
			// source term and dstWeight see the reduced alpha.
			srcAlpha *= alpha;
			float dstAlpha; float dst1; float dst2; float dst3;
			GrapeCity.Documents.Buffers.ContourFlags.SplitColor(destination, out dstAlpha, out dst1, out dst2, out dst3);
			float orig1 = src1; float orig2 = src2; float orig3 = src3;
			blend(ref src1, ref src2, ref src3, dst1, dst2, dst3);
			float dstWeight = (1 - srcAlpha) * dstAlpha;
			src1 = ((src1 - orig1) * dstAlpha + orig1) * srcAlpha + dst1 * dstWeight;
			src2 = ((src2 - orig2) * dstAlpha + orig2) * srcAlpha + dst2 * dstWeight;
			src3 = ((src3 - orig3) * dstAlpha + orig3) * srcAlpha + dst3 * dstWeight;
			srcAlpha += dstWeight;
			uint result = (uint)(System.Math.Max(0, System.Math.Min(1, srcAlpha)) * 255 + 0.5f);
			if (result == 0) {
				result = 16777215;
			}
			else {
				srcAlpha = 255 / srcAlpha;
				result = (result << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, src1 * srcAlpha)) + 0.5f);
				result = (result << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, src2 * srcAlpha)) + 0.5f);
				result = (result << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, src3 * srcAlpha)) + 0.5f);
			}
			if (opaque) {
				result |= 4278190080; // ALPHA
			}
			return result;
		}

		private static uint BlendPixel(uint destination, uint source, bool opaque, GrapeCity.Documents.Buffers.ContourFlags.BlendFunction blend) {
			// For an opaque target the destination's top byte is forced to full before splitting,
			// so the destination counts as fully covered whatever that byte held.
			if (opaque) {
				destination |= 4278190080; // ALPHA
			}
			float srcAlpha; float src1; float src2; float src3;
			// Alpha comes back on a 0..1 scale, as the clamp to that range before scaling by 255
			// below shows.
			GrapeCity.Documents.Buffers.ContourFlags.SplitColor(source, out srcAlpha, out src1, out src2, out src3);
			float dstAlpha; float dst1; float dst2; float dst3;
			GrapeCity.Documents.Buffers.ContourFlags.SplitColor(destination, out dstAlpha, out dst1, out dst2, out dst3);
			float orig1 = src1; float orig2 = src2; float orig3 = src3;
			// blend rewrites the source channels using the destination ones; the orig values keep
			// the unblended source.
			blend(ref src1, ref src2, ref src3, dst1, dst2, dst3);
			// The blended colour is mixed with the original source by the destination alpha, so
			// over a transparent destination the source is used as it is. That mix is weighted by
			// the source alpha, and the destination adds dst * dstWeight, where dstWeight = (1 -
			// srcAlpha) * dstAlpha. The output alpha is srcAlpha + dstWeight. Example: srcAlpha
			// 0.5, dstAlpha 1, src1 1, dst1 0 and a blend that leaves channels unchanged give src1
			// 0.5 and alpha 1.
			float dstWeight = (1 - srcAlpha) * dstAlpha;
			src1 = ((src1 - orig1) * dstAlpha + orig1) * srcAlpha + dst1 * dstWeight;
			src2 = ((src2 - orig2) * dstAlpha + orig2) * srcAlpha + dst2 * dstWeight;
			src3 = ((src3 - orig3) * dstAlpha + orig3) * srcAlpha + dst3 * dstWeight;
			srcAlpha += dstWeight;
			// The alpha is clamped, scaled to a byte, rounded and placed as the top byte. Each
			// channel is divided back by the output alpha (255 / alpha) and packed below it in the
			// order 1, 2, 3. Continuing the example: alpha byte 255 and channel 0.5 * 255 + 0.5,
			// which truncates to 128.
			uint result = (uint)(System.Math.Max(0, System.Math.Min(1, srcAlpha)) * 255 + 0.5f);
			// When the alpha rounds to 0, the division by a near-zero alpha is skipped. The result
			// is then 16777215, whose top byte is zero and whose three low bytes are all set.
			if (result == 0) {
				result = 16777215;
			}
			else {
				srcAlpha = 255 / srcAlpha;
				result = (result << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, src1 * srcAlpha)) + 0.5f);
				result = (result << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, src2 * srcAlpha)) + 0.5f);
				result = (result << 8) | (uint)(System.Math.Max(0, System.Math.Min(255, src3 * srcAlpha)) + 0.5f);
			}
			// An opaque target also gets full alpha in the result, even when the computed alpha
			// was lower.
			if (opaque) {
				result |= 4278190080; // ALPHA
			}
			return result;
		}
	}
}
