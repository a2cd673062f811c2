using System;
using System.Drawing;
using System.Numerics;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// A path made by a <see cref="GcGraphics"/> for drawing, filling and clipping on it: a list
    /// of figures, each started by <see cref="BeginFigure"/>, made of line and curve segments and
    /// ended by <see cref="EndFigure"/>.
    /// </summary>
    public interface IPath : IDisposable
    {
        /// <summary>True between <see cref="BeginFigure"/> and <see cref="EndFigure"/> or <see cref="CancelFigure"/>.</summary>
        bool FigureStarted { get; }

        /// <summary>True when the current figure has at least one segment.</summary>
        bool FigureHasSegments { get; }

        /// <summary>The fill rule used when the path is filled or clipped to.</summary>
        void SetFillMode(FillMode fillMode);

        FillMode GetFillMode();

        /// <summary>Starts a new figure at the point.</summary>
        void BeginFigure(PointF point);

        /// <summary>Adds a line from the current point.</summary>
        void AddLine(PointF point);

        /// <summary>Adds a cubic Bezier curve from the current point.</summary>
        void AddBezier(PointF controlPoint1, PointF controlPoint2, PointF endPoint);

        /// <summary>Adds a quadratic Bezier curve from the current point.</summary>
        void AddQuadraticBezier(PointF controlPoint, PointF endPoint);

        /// <summary>Adds an elliptical arc from the current point.</summary>
        void AddArc(ArcSegment arc);

        /// <summary>Ends the current figure, open or closed.</summary>
        void EndFigure(FigureEnd figureEnd);

        /// <summary>Drops the current figure without adding it.</summary>
        void CancelFigure();

        /// <summary>Adds a whole rectangle figure (clockwise from the top left corner).</summary>
        void AddRect(RectangleF rect, FigureEnd figureEnd)
        {
            BeginFigure(new PointF(rect.Left, rect.Top));
            AddLine(new PointF(rect.Right, rect.Top));
            AddLine(new PointF(rect.Right, rect.Bottom));
            AddLine(new PointF(rect.Left, rect.Bottom));
            EndFigure(figureEnd);
        }

        /// <summary>Adds a whole ellipse figure inscribed in the rectangle (four quarter Beziers).</summary>
        void AddEllipse(RectangleF rect, FigureEnd figureEnd)
        {
            const float k = 0.5522848f;
            float cx = rect.Left + rect.Width / 2, cy = rect.Top + rect.Height / 2;
            float rx = rect.Width / 2, ry = rect.Height / 2;
            BeginFigure(new PointF(cx + rx, cy));
            AddBezier(new PointF(cx + rx, cy + k * ry), new PointF(cx + k * rx, cy + ry), new PointF(cx, cy + ry));
            AddBezier(new PointF(cx - k * rx, cy + ry), new PointF(cx - rx, cy + k * ry), new PointF(cx - rx, cy));
            AddBezier(new PointF(cx - rx, cy - k * ry), new PointF(cx - k * rx, cy - ry), new PointF(cx, cy - ry));
            AddBezier(new PointF(cx + k * rx, cy - ry), new PointF(cx + rx, cy - k * ry), new PointF(cx + rx, cy));
            EndFigure(figureEnd);
        }

        /// <summary>Ends building: an open figure is ended, and the path can be drawn.</summary>
        void Close();

        /// <summary>True once <see cref="Close"/> was called: the path is finished.</summary>
        bool IsClosed { get; }

        /// <summary>The bounds of the path with the transform applied to it.</summary>
        RectangleF GetBounds(Matrix3x2 transform);
    }

    /// <summary>
    /// A clip area made once by <see cref="GcGraphics.CreateClipRegion(IPath)"/> and pushed as often as needed.
    /// </summary>
    public interface IClipRegion : IDisposable
    {
    }

    /// <summary>
    /// An image that a <see cref="GcGraphics"/> can draw.
    /// </summary>
    public interface IImage
    {
        /// <summary>Width in pixels.</summary>
        int Width { get; }

        /// <summary>Height in pixels.</summary>
        int Height { get; }

        /// <summary>Horizontal resolution in dots per inch.</summary>
        float HorizontalResolution { get; }

        /// <summary>Vertical resolution in dots per inch.</summary>
        float VerticalResolution { get; }

        /// <summary>The image as a new bitmap of its own (effects applied to it leave the image as it is).</summary>
        GrapeCity.Documents.Imaging.GcBitmap ToGcBitmap();

        /// <summary>The image as a new bitmap; <paramref name="clip"/> tells whether the bitmap has another
        /// size than the image's <see cref="Width"/> and <see cref="Height"/>.</summary>
        GrapeCity.Documents.Imaging.GcBitmap ToGcBitmap(out bool clip)
        {
            var bmp = ToGcBitmap();
            clip = bmp.PixelWidth != Width || bmp.PixelHeight != Height;
            return bmp;
        }
    }

    /// <summary>
    /// The content drawn into an isolated layer, to be composited or used as a soft mask.
    /// </summary>
    public interface IGcTransparencyGroup : IDisposable
    {
        /// <summary>The device bounds of the group.</summary>
        Rectangle Bounds { get; }

        /// <summary>
        /// The surface to draw the group's content on; its pixels start at the group's top left
        /// corner (<see cref="Bounds"/>.Location on the surface that made it).
        /// </summary>
        GcGraphics Graphics { get; }
    }

    /// <summary>
    /// Changes each alpha value of a soft mask before it is applied.
    /// </summary>
    public interface IGcTransparencyMaskFilter
    {
        byte FilterAlphaValue(byte alpha);
    }
}
