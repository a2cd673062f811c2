
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.ViewModel;

namespace GrapeCity.Documents.Excel.PDF
{
    /// <summary>
    /// The outline a picture with rounded corners is clipped to and bordered by.
    /// </summary>
    internal static class PictureOutlines
    {
        /// <summary>
        /// The outline of the box with its corners rounded by radius (in the box's units; no more
        /// than half the shorter side), as one closed path in EMUs from the box's top-left corner,
        /// the way the drawing list's paths are placed.
        /// </summary>
        public static List<FreeformPath> RoundedRectangle(RectD box, double radius)
        {
            double width = FontMetrics.PointsToEmu(box.Width);
            double height = FontMetrics.PointsToEmu(box.Height);
            double r = FontMetrics.PointsToEmu(Math.Max(0d, Math.Min(radius, Math.Min(box.Width, box.Height) / 2d)));

            FreeformPath path = new FreeformPath();
            path.e.Add(new PathMoveSegment { a = PathCommand.MoveTo, b = r, c = 0 });
            path.e.Add(new PathMoveSegment { a = PathCommand.LnTo, b = width - r, c = 0 });
            path.e.Add(Corner(r, 270));
            path.e.Add(new PathMoveSegment { a = PathCommand.LnTo, b = width, c = height - r });
            path.e.Add(Corner(r, 0));
            path.e.Add(new PathMoveSegment { a = PathCommand.LnTo, b = r, c = height });
            path.e.Add(Corner(r, 90));
            path.e.Add(new PathMoveSegment { a = PathCommand.LnTo, b = 0, c = r });
            path.e.Add(Corner(r, 180));
            path.e.Add(new PathSegment { a = PathCommand.Close });
            return new List<FreeformPath> { path };
        }

        /// <summary>A quarter circle of radius r clockwise from the start angle (degrees).</summary>
        private static ArcPathCommand Corner(double r, double startDegrees)
        {
            return new ArcPathCommand { a = PathCommand.ArcTo, e = r, f = r, g = startDegrees * 60000d, h = 90d * 60000d };
        }
    }
}
