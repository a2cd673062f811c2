/*
 * Records the geometry of everything drawn onto a graphics surface, without rasterizing it, and
 * then works out how far that drawing extends. The drawing overrides filter out invisible work,
 * such as transparent colors, zero-width pens and empty paths. Each remaining shape becomes a
 * PathRecord that keeps the path, the transform in effect at that moment and, for strokes, the
 * pen. After drawing is finished, ComputeBounds measures every record and keeps four overall
 * extremes. Each extreme also keeps the span of a companion coordinate along it. GetPixelBounds
 * then rounds those extremes out to whole pixels.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;

namespace GrapeCity.Documents.Rendering
{
  internal class GeometryRecorder : GcGraphics
  {
    /// <summary>
    /// Holds one recorded path with the surface transform it was drawn under, plus twelve extent
    /// values. The extents stay zero until Compute runs, and ComputeBounds is the method that calls
    /// Compute.
    /// </summary>
    internal class PathRecord
    {
      /// <summary>
      /// InternalDrawPath compares this field by reference against the next stroked path, so that a
      /// fill followed by a stroke of the same path object shares one record.
      /// </summary>
      private GraphicsPath path;

      private readonly Matrix3x2 transform;

      /// <summary>
      /// Null for fills; a non-null pen makes Compute measure the outline widened by the pen
      /// instead of the bare path.
      /// </summary>
      private Pen pen;

      /// <summary>
      /// These fields are passed as out arguments to GetExtremes in a fixed order, and
      /// ComputeBounds reads them back through the properties in its own pairing.
      /// </summary>
      private float left;

      private float topAtLeft;

      private float right;

      private float topAtRight;

      private float bottom;

      private float leftAtBottom;

      private float rightAtTop;

      private float rightAtBottom;

      private float topAtRight2;

      private float leftAtTop;

      private float bottomAtLeft;

      private float bottomAtRight;

      internal GraphicsPath Path
      {
        get
        {
          return this.path;
        }
        set
        {
          this.path = value;
        }
      }

      internal Matrix3x2 Transform2 => this.transform;

      internal Pen StrokePen
      {
        get
        {
          return this.pen;
        }
        set
        {
          this.pen = value;
        }
      }

      internal float Left => this.left;

      internal float TopAtLeft => this.topAtLeft;

      internal float Right => this.right;

      internal float TopAtRight => this.topAtRight;

      internal float Bottom => this.bottom;

      internal float LeftAtBottom => this.leftAtBottom;

      internal float RightAtTop => this.rightAtTop;

      internal float RightAtBottom => this.rightAtBottom;

      internal float TopAtRight2 => this.topAtRight2;

      internal float LeftAtTop => this.leftAtTop;

      internal float BottomAtLeft => this.bottomAtLeft;

      internal float BottomAtRight => this.bottomAtRight;

      internal PathRecord(GraphicsPath path, Matrix3x2 transform)
      {
        this.path = path;
        this.transform = transform;
      }

      internal PathRecord(GraphicsPath path, Matrix3x2 transform, Pen pen)
      {
        this.path = path;
        this.transform = transform;
        this.pen = pen;
      }

      /// <summary>
      /// Must run before any extent property is read. Each call overwrites all twelve values from
      /// the current path, transform and pen.
      /// </summary>
      internal void Compute()
      {
        GraphicsPath graphicsPath = this.path;
        if (this.pen != null)
        {
          // Widening uses a new path for measuring only. The recorded path itself is left as it
          // was.
          graphicsPath = graphicsPath.Widen(this.pen);
        }
        graphicsPath.GetExtremes(this.transform, out this.left, out this.topAtLeft, out this.right, out this.topAtRight, out this.bottom, out this.leftAtBottom, out this.rightAtTop, out this.rightAtBottom, out this.topAtRight2, out this.leftAtTop, out this.bottomAtLeft, out this.bottomAtRight);
      }
    }

    /// <summary>
    /// Records in drawing order. InternalDrawPath relies on this order when it inspects only the
    /// last entry.
    /// </summary>
    private readonly List<PathRecord> paths;

    /// <summary>
    /// Converts the fixed 96-unit drawing space into surface pixels. A resolution of 192 gives a
    /// uniform scale of 2.
    /// </summary>
    private readonly Matrix3x2 scale;

    private Matrix3x2 transform;

    /// <summary>
    /// The user transform followed by the scale. Every new record captures this value at the time
    /// of the call.
    /// </summary>
    private Matrix3x2 currentTransform;

    /// <summary>
    /// Captured once in the constructor, so later assignments to Transform do not change it.
    /// </summary>
    private readonly Matrix3x2 surfaceTransform;

    /// <summary>
    /// The overall extents and their companion spans. They stay at their defaults until
    /// ComputeBounds finds at least one record.
    /// </summary>
    private float minX;

    private float minXY;

    private float maxXY;

    private float maxX;

    private float minYX;

    private float maxYX;

    private float minY;

    private float minYCorner;

    private float maxYCorner;

    private float maxY;

    private float maxXCorner;

    private float maxYCorner2;

    private readonly float resolution;

    /// <summary>
    /// Always reports 96 and ignores assignments. Callers therefore draw in 96-unit coordinates,
    /// and the real pixel resolution appears only through SurfaceResolution and the scale.
    /// </summary>
    public override float Resolution
    {
      get
      {
        return 96f;
      }
      set
      {
      }
    }

    public override float? SurfaceResolution => new float?(this.resolution);

    internal Matrix3x2 SurfaceTransform => this.surfaceTransform;

    public override Matrix3x2 Transform
    {
      get
      {
        return this.transform;
      }
      set
      {
        this.transform = value;
        // Recomputes the combined matrix on every assignment, so paths recorded afterwards use the
        // new transform and earlier records keep their own.
        this.currentTransform = value * this.scale;
      }
    }

    internal Matrix3x2 CurrentTransform => this.currentTransform;

    internal List<PathRecord> RecordedPaths => this.paths;

    internal float MinX => this.minX;

    internal float MinXY => this.minXY;

    internal float MaxXY => this.maxXY;

    internal float MaxX => this.maxX;

    internal float MinYX => this.minYX;

    internal float MaxYX => this.maxYX;

    internal float MinY => this.minY;

    internal float MinYCorner => this.minYCorner;

    internal float MaxYCorner => this.maxYCorner;

    internal float MaxY => this.maxY;

    internal float MaxXCorner => this.maxXCorner;

    internal float MaxYCorner2 => this.maxYCorner2;

    internal GeometryRecorder(Matrix3x2 transform, float resolution)
    {
      this.resolution = resolution;
      // Example: a resolution of 72 gives a scale of 0.75, so a point at 96 drawing units lands at
      // 72 pixels.
      this.scale = Matrix3x2.CreateScale(this.resolution / 96f);
      this.paths = new List<PathRecord>();
      this.transform = transform;
      this.currentTransform = transform * this.scale;
      this.surfaceTransform = this.currentTransform;
    }

    /// <summary>
    /// Computes every record, then finds four extremes: the minimum Left, the maximum TopAtRight,
    /// the minimum RightAtTop and the maximum LeftAtTop. For each extreme it also keeps a low/high
    /// span taken from the paired properties of every record that lies within 0.02 of that extreme.
    /// With no records it returns at once and leaves the fields untouched.
    /// </summary>
    internal void ComputeBounds()
    {
      List<PathRecord> records = this.paths;
      int count = records.Count;
      if (count == 0)
      {
        return;
      }
      // The first record seeds all twelve accumulators, so the loop below starts at index 1.
      PathRecord record = records[0];
      record.Compute();
      float left = record.Left
          , right = record.TopAtRight
          , top = record.RightAtTop
          , bottom = record.LeftAtTop
          , leftLow = record.TopAtLeft
          , leftHigh = record.Right
          , rightLow = record.Bottom
          , rightHigh = record.LeftAtBottom
          , topLow = record.RightAtBottom
          , topHigh = record.TopAtRight2
          , bottomLow = record.BottomAtLeft
          , bottomHigh = record.BottomAtRight;
      // First pass. Whenever a record sets a new extreme, the span is reset to that record's own
      // pair, discarding pairs from the earlier winner.
      for (int i = 1; i < count; i++)
      {
        record = records[i];
        record.Compute();
        if (record.Left < left)
        {
          left = record.Left;
          leftLow = record.TopAtLeft;
          leftHigh = record.Right;
        }
        if (right < record.TopAtRight)
        {
          right = record.TopAtRight;
          rightLow = record.Bottom;
          rightHigh = record.LeftAtBottom;
        }
        if (record.RightAtTop < top)
        {
          top = record.RightAtTop;
          topLow = record.RightAtBottom;
          topHigh = record.TopAtRight2;
        }
        if (bottom < record.LeftAtTop)
        {
          bottom = record.LeftAtTop;
          bottomLow = record.BottomAtLeft;
          bottomHigh = record.BottomAtRight;
        }
      }
      // Moves each extreme 0.02 inward, so the second pass also picks up records that nearly touch
      // it. Example: with Left values 10.00, 10.01 and 12, the threshold becomes 10.02, and both
      // of the first two records widen the left span.
      left += 0.02f;
      right -= 0.02f;
      top += 0.02f;
      bottom -= 0.02f;
      // Second pass. It reads the values computed in the first pass and does not call Compute
      // again.
      for (int j = 0; j < count; j++)
      {
        record = records[j];
        if (record.Left < left)
        {
          if (record.TopAtLeft < leftLow)
          {
            leftLow = record.TopAtLeft;
          }
          if (leftHigh < record.Right)
          {
            leftHigh = record.Right;
          }
        }
        if (right < record.TopAtRight)
        {
          if (record.Bottom < rightLow)
          {
            rightLow = record.Bottom;
          }
          if (rightHigh < record.LeftAtBottom)
          {
            rightHigh = record.LeftAtBottom;
          }
        }
        if (record.RightAtTop < top)
        {
          if (record.RightAtBottom < topLow)
          {
            topLow = record.RightAtBottom;
          }
          if (topHigh < record.TopAtRight2)
          {
            topHigh = record.TopAtRight2;
          }
        }
        if (bottom < record.LeftAtTop)
        {
          if (record.BottomAtLeft < bottomLow)
          {
            bottomLow = record.BottomAtLeft;
          }
          if (bottomHigh < record.BottomAtRight)
          {
            bottomHigh = record.BottomAtRight;
          }
        }
      }
      // Adding back 0.02 restores the extreme found in the first pass; the inward shift only
      // served as a threshold.
      this.minX = left - 0.02f;
      this.minXY = leftLow;
      this.maxXY = leftHigh;
      this.maxX = right + 0.02f;
      this.minYX = rightLow;
      this.maxYX = rightHigh;
      this.minY = top - 0.02f;
      this.minYCorner = topLow;
      this.maxYCorner = topHigh;
      this.maxY = bottom + 0.02f;
      this.maxXCorner = bottomLow;
      this.maxYCorner2 = bottomHigh;
    }

    /// <summary>
    /// Rounds the extents outward to whole pixels. The 0.98 nudge lets a value up to 0.02 past an
    /// integer snap to that integer instead of spilling into the next pixel.
    /// </summary>
    internal System.Drawing.Rectangle GetPixelBounds()
    {
      // Truncation floors non-negative values directly; negative values are shifted first.
      // Example: -0.5 becomes -1.48 and truncates to -1, and -1.01 becomes -1.99 and also gives
      // -1.
      int left = (this.minX >= 0f) ? ((int)this.minX) : ((int)(this.minX - 0.98f));
      int top = (this.minY >= 0f) ? ((int)this.minY) : ((int)(this.minY - 0.98f));
      // Example: maxX 3.01 gives 3.99, truncated to 3, while 3.03 gives 4.01, truncated to 4. With
      // minX 2.5 the width is 3 - 2 = 1.
      int right = (this.maxX >= 0f) ? ((int)(this.maxX + 0.98f)) : ((int)this.maxX);
      int bottom = (this.maxY >= 0f) ? ((int)(this.maxY + 0.98f)) : ((int)this.maxY);
      return new System.Drawing.Rectangle(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Records a fill that reaches this class directly rather than through the drawing overrides.
    /// Fills without opacity are dropped.
    /// </summary>
    internal void RecordPath(Fill fill, IPath path)
    {
      if (!fill.HasOpacity)
      {
        return;
      }
      // Only paths created by InternalCreatePath have this type; any other IPath makes the cast
      // throw InvalidCastException.
      GcBitmapGraphics.Path bitmapPath = (GcBitmapGraphics.Path)path;
      // The path is closed before its GraphicsPath is read, so the recorded geometry includes the
      // closing segments.
      bitmapPath.Close();
      GraphicsPath graphicsPath = bitmapPath.GraphicsPath;
      // Paths with no figures are not recorded, so they cannot add an extent.
      if (graphicsPath.Figures.Length != 0)
      {
        this.paths.Add(new PathRecord(graphicsPath, this.currentTransform));
      }
    }

    /// <summary>
    /// Supplies the path type that every recording method casts back to.
    /// </summary>
    protected override IPath InternalCreatePath()
    {
      return new GcBitmapGraphics.Path();
    }

    /// <summary>
    /// Records a stroke unless the pen would draw nothing, either because its width is zero or less
    /// or because its color alpha is 0.
    /// </summary>
    protected override void InternalDrawPath(IPath path, Pen pen)
    {
      if (pen.Width > 0f && pen.Color.A != 0)
      {
        GcBitmapGraphics.Path bitmapPath = (GcBitmapGraphics.Path)path;
        bitmapPath.Close();
        GraphicsPath graphicsPath = bitmapPath.GraphicsPath;
        List<PathRecord> records = this.paths;
        int lastIndex = records.Count - 1;
        if (lastIndex >= 0)
        {
          PathRecord last = records[lastIndex];
          // When the same path object was just filled under the same transform, the pen is
          // attached to that record instead of adding a second one. Compute then measures the
          // widened outline for it.
          if (object.ReferenceEquals(last.Path, graphicsPath) && last.Transform2 == this.currentTransform)
          {
            last.StrokePen = pen;
            return;
          }
        }
        // The emptiness check comes after the merge check, so an empty path can still receive a
        // pen on a matching earlier record.
        if (graphicsPath.Figures.Length != 0)
        {
          records.Add(new PathRecord(graphicsPath, this.currentTransform, pen));
        }
      }
    }

    /// <summary>
    /// Only a solid brush with alpha 0 is skipped. Any other brush is recorded whatever its colors.
    /// </summary>
    protected override void InternalFillPath(IPath path, Brush brush, RectangleF? bounds, Matrix3x2? brushTransform)
    {
      SolidBrush solidBrush = brush as SolidBrush;
      if (solidBrush != null)
      {
        if (solidBrush.Color.A == 0)
        {
          return;
        }
      }
      GcBitmapGraphics.Path bitmapPath = (GcBitmapGraphics.Path)path;
      bitmapPath.Close();
      GraphicsPath graphicsPath = bitmapPath.GraphicsPath;
      if (graphicsPath.Figures.Length != 0)
      {
        this.paths.Add(new PathRecord(graphicsPath, this.currentTransform));
      }
    }

    /// <summary>
    /// A fill with a plain color is recorded only if its alpha is nonzero.
    /// </summary>
    protected override void InternalFillPath(IPath path, Color color)
    {
      if (color.A != 0)
      {
        GcBitmapGraphics.Path bitmapPath = (GcBitmapGraphics.Path)path;
        bitmapPath.Close();
        GraphicsPath graphicsPath = bitmapPath.GraphicsPath;
        if (graphicsPath.Figures.Length != 0)
        {
          this.paths.Add(new PathRecord(graphicsPath, this.currentTransform));
        }
      }
    }

    /// <summary>
    /// Text is represented by a filled rectangle covering its content area, not by glyph outlines.
    /// Nothing is recorded when Truncate returns false.
    /// </summary>
    protected override void InternalDrawTextLayout(TextLayout textLayout, PointF origin)
    {
      if (!textLayout.Truncate(TrimmingGranularity.None))
      {
        return;
      }
      float x = origin.X;
      float y = origin.Y;
      // Resolution is always 96 here. A layout at 72 therefore gives 96 / 72 ≈ 1.333 for its
      // content coordinates.
      float resolutionScale = this.Resolution / textLayout.Resolution;
      RectangleF rectangle = new RectangleF(textLayout.ContentX * resolutionScale + x, textLayout.ContentY * resolutionScale + y, textLayout.ContentWidth * resolutionScale, textLayout.ContentHeight * resolutionScale);
      // The color has no effect on the result, because InternalFillRectangle records only the
      // rectangle.
      this.InternalFillRectangle(rectangle, Color.Green);
    }

    /// <summary>
    /// Records the rectangle as a single-figure path under the current transform. There is no alpha
    /// check here, unlike InternalFillPath.
    /// </summary>
    protected override void InternalFillRectangle(RectangleF rectangle, Color color)
    {
      RectangularFigure item = new RectangularFigure(rectangle);
      this.paths.Add(new PathRecord(new GraphicsPath(new IFigure[1]
      {
        item
      }), this.currentTransform));
    }
  }
}
