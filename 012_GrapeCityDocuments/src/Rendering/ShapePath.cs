/*
 * Holds a preset shape's figures and guides and draws them onto a GcGraphics. Draw builds one
 * IPath per figure from its commands, scaling the figure's coordinates to the shape's size and
 * passing along the shape's flip flags. It then hands the path to the fragment: closed paths are
 * painted with the figure's fill mode and line color, while paths left open are drawn only in one
 * case.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
  internal class ShapePath
  {
    private readonly GeometryType geometryType;
    private readonly List<PathFigure> _compShapes;
    private readonly QuadOperands _transformations;

    internal ShapePath(GeometryType geometryType, List<PathFigure> compShapes, QuadOperands transformations)
    {
      this.geometryType = geometryType;
      _compShapes = compShapes;
      _transformations = transformations;
    }

    public GeometryType PathType => geometryType;

    public List<PathFigure> Segments => _compShapes;

    public QuadOperands Guides => _transformations;

    internal void Draw(
      GcGraphics graphics,
      SharedShape shape,
      ShapeFragment fragment,
      System.Drawing.Color? lineColor)
    {
      int nOfCompShape = _compShapes.Count;

      float pathWidth = shape.Width;
      float pathHeight = shape.Height;

      // These are passed by ref through every AppendTo call and are not reset between figures.
      float startX = 0;
      float startY = 0;

      bool hFlip = shape.HorizontalFlip;
      bool vFlip = shape.VerticalFlip;


      for (int i = 0; i < nOfCompShape; i++)
      {
        PathFigure compShape = _compShapes[i];
        var widthScale = 1.0f;
        var heightScale = 1.0f;

        // The figure's StartX and StartY serve as its own coordinate extent. With shape width 200
        // and StartX 100 the scale is 2, and an extent of 0 leaves the scale at 1.
        if (compShape.StartX != 0)
          widthScale = pathWidth / compShape.StartX;

        if (compShape.StartY != 0)
          heightScale = pathHeight / compShape.StartY;

        var segments = compShape.Commands;

        IPath path = null;

        bool isPathOpened = false;

        for (int j = 0; j < segments.Count; j++)
        {
          PathCommand s = segments[j];
          if (s.Kind == PathCommandKind.MoveTo)
          {
            // The path is created lazily on the first MoveTo. A later MoveTo first ends the
            // previous sub-figure as open if it was not closed.
            if (path == null)
            {
              path = graphics.CreatePath();
            }
            else if (isPathOpened)
            {
              path.EndFigure(FigureEnd.Open);
            }
            s.AppendTo(path, hFlip, vFlip, widthScale, heightScale, pathWidth, pathHeight, ref startX, ref startY);
            isPathOpened = true;
          }
          else if (s.Kind == PathCommandKind.CloseFigure)
          {
            // A CloseFigure that arrives before any MoveTo is ignored.
            if (path != null)
            {
              path.EndFigure(FigureEnd.Closed);
              isPathOpened = false;
            }
          }
          else
          {
            // Drawing commands that come before the first MoveTo are dropped.
            if (path != null)
              s.AppendTo(path, hFlip, vFlip, widthScale, heightScale, pathWidth, pathHeight, ref startX, ref startY);
          }
        }

        if (path != null)
        {
          // When the last sub-figure was left open, the outline is drawn only if the figure is
          // marked Closed and no non-empty line color was given; otherwise nothing is drawn for
          // this figure.
          if (isPathOpened)
          {
            path.EndFigure(FigureEnd.Open);
            path.Close();
            if (compShape.Closed)
            {
              if ((lineColor == null) || lineColor.Value.IsEmpty)
              {
                fragment.DrawPath(graphics, shape, path);
              }
            }
          }
          else
          {
            // When the last sub-figure was closed, the path is painted with the figure's fill
            // mode, its Closed flag and the line color.
            path.Close();
            fragment.PaintPath(graphics, shape, path, compShape.FillMode, compShape.Closed, lineColor);
          }
          // Each figure's path is disposed once it has been handed to the fragment.
          path.Dispose();
        }
      }
    }
  }
}
