using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// The row routines BitmapRenderer's fills call for a band of rows [top, bottom) and columns
    /// [left, right) (each band may run on its own thread): they hand the rows to RegionPainter.
    /// High quality samples five lines a row, else three; aliased takes pixel centres only.
    /// </summary>
    public partial class BitmapRenderer
    {
        private static int SubRows(bool highQuality) => highQuality ? 5 : 3;

        /// <summary>The device-space polygons of a path's flattened figures as a region.</summary>
        private static Region PolygonRegion(PointF[][] points, bool winding)
        {
            var figures = new IFigure[points.Length];
            for (int i = 0; i < points.Length; i++)
                figures[i] = new PolygonFigure(points[i] ?? new PointF[0]);
            var region = new Region(figures, winding);
            region.MapToDevice(Matrix3x2.Identity);
            return region;
        }

        /// <summary>Fills a clip region with a colour (no blend mode).</summary>
        internal static void FillClipRows(int top, int bottom, int left, int right, uint color, GcBitmap target, GcBitmap background,
            GrayscaleBitmap grayscale, BilevelBitmap bilevel, Region region, bool aliased, bool highQuality)
        {
            RegionPainter.Paint(target, region, top, bottom, left, right, color, null, Matrix3x2.Identity, BlendMode.Normal,
                aliased, SubRows(highQuality), grayscale, bilevel, background, false);
        }

        /// <summary>Fills the flattened figures of a path (device-space polygons) with a colour.</summary>
        internal void FillPathRows(int top, int bottom, int left, int right, PointF[][] points, uint color, bool winding, GcBitmap target,
            GcBitmap background, GrayscaleBitmap grayscale, BilevelBitmap bilevel, bool useBackground, bool modifyBackground,
            int maxIntersections, BlendMode blendMode, bool aliased, bool highQuality)
        {
            RegionPainter.Paint(target, PolygonRegion(points, winding), top, bottom, left, right, color, null, Matrix3x2.Identity,
                blendMode, aliased, SubRows(highQuality), grayscale, bilevel, useBackground ? background : null, modifyBackground);
        }

        /// <summary>Fills the flattened figures of a path with the colours of a fill source.</summary>
        internal void FillPathRowsFromSource(int top, int bottom, int left, int right, PointF[][] points, FillSource fill, Matrix3x2 deviceToUser,
            bool winding, int maxIntersections, GcBitmap target, GcBitmap background, GrayscaleBitmap grayscale,
            BilevelBitmap bilevel, bool useBackground, bool modifyBackground, BlendMode blendMode, bool aliased, bool highQuality)
        {
            RegionPainter.Paint(target, PolygonRegion(points, winding), top, bottom, left, right, 0, fill, deviceToUser,
                blendMode, aliased, SubRows(highQuality), grayscale, bilevel, useBackground ? background : null, modifyBackground);
        }

        /// <summary>Fills a region (already mapped to device space) with a colour.</summary>
        internal void FillRegionRows(int top, int bottom, int left, int right, uint color, GcBitmap target, GcBitmap background,
            GrayscaleBitmap grayscale, BilevelBitmap bilevel, bool useBackground, bool modifyBackground, Region region,
            BlendMode blendMode, bool aliased, bool highQuality)
        {
            RegionPainter.Paint(target, region, top, bottom, left, right, color, null, Matrix3x2.Identity, blendMode,
                aliased, SubRows(highQuality), grayscale, bilevel, useBackground ? background : null, modifyBackground);
        }
            /// <summary>Fills a region (already mapped to device space) with the colours of a fill source.</summary>
        internal void FillRegionRowsFromSource(int top, int bottom, int left, int right, FillSource fill, Matrix3x2 deviceToUser, GcBitmap target,
            GcBitmap background, GrayscaleBitmap grayscale, BilevelBitmap bilevel, bool useBackground, bool modifyBackground,
            Region region, BlendMode blendMode, bool aliased, bool highQuality)
        {
            RegionPainter.Paint(target, region, top, bottom, left, right, 0, fill, deviceToUser, blendMode,
                aliased, SubRows(highQuality), grayscale, bilevel, useBackground ? background : null, modifyBackground);
        }

        /// <summary>Fills the flattened figures of a path with a fill that works in device space (a hatch).</summary>
        internal void FillPathRowsDeviceFill(int top, int bottom, int left, int right, PointF[][] points, FillSource fill, bool winding,
            GcBitmap target, GcBitmap background, GrayscaleBitmap grayscale, BilevelBitmap bilevel, bool useBackground,
            bool modifyBackground, int maxIntersections, BlendMode blendMode, bool aliased, bool highQuality)
        {
            RegionPainter.Paint(target, PolygonRegion(points, winding), top, bottom, left, right, 0, fill, Matrix3x2.Identity,
                blendMode, aliased, SubRows(highQuality), grayscale, bilevel, useBackground ? background : null, modifyBackground);
        }

        /// <summary>Fills a region (already mapped to device space) with a fill that works in device space (a hatch).</summary>
        internal void FillRegionRowsDeviceFill(int top, int bottom, int left, int right, FillSource fill, GcBitmap target, GcBitmap background,
            GrayscaleBitmap grayscale, BilevelBitmap bilevel, bool useBackground, bool modifyBackground, Region region,
            BlendMode blendMode, bool aliased, bool highQuality)
        {
            RegionPainter.Paint(target, region, top, bottom, left, right, 0, fill, Matrix3x2.Identity, blendMode,
                aliased, SubRows(highQuality), grayscale, bilevel, useBackground ? background : null, modifyBackground);
        }
    }
}
