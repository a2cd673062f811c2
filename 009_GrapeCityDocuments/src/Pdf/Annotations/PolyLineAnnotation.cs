/*
 * Draws an open polyline annotation with optional shapes at its first and last vertex.
 * UpdateAppearance first checks that something would be visible. It then builds a bounding box
 * from the vertices, widens it for any line endings and for half the stroke width, stores it as
 * the page rectangle, and redraws the appearance with vertices shifted to box-local coordinates.
 * DrawOnPage skips the appearance and draws the same line straight onto page graphics from the
 * PDF-space vertices. The start and end styles live at ending indexes 0 and 1, and changing either
 * one rebuilds the appearance.
 */
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System;
using System.Drawing;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Drawing;
using System.Numerics;
using GrapeCity.Documents.ColorSpaces;

namespace GrapeCity.Documents.Pdf.Annotations
{
  public class PolyLineAnnotation : PolygonAnnotationBase
  {
    private const LineEndingStyle DefaultEndStyle = LineEndingStyle.None;
    private const LineEndingStyle DefaultStartStyle = LineEndingStyle.None;

    internal PolyLineAnnotation(IPdfDict dict) : base(dict)
    {
    }

    public PolyLineAnnotation():
      base(PdfName.Std.PolyLine)
    {      
    }

    private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
    {
      return new PolyLineAnnotation(null);
    }

    internal override void UpdateAppearance()
    {
      float opacity, wid;
      Color clr;
      // Nothing is redrawn when opacity is near zero, the width is not positive, or the color
      // paints nothing. The old appearance is kept.
      if (!TryGetDrawParams(out opacity,out wid, out clr))
        return;

      var points = Points;
      // A polyline needs at least two vertices to draw.
      if (points == null || points.Count <= 1)
        return;

      var styleStart = LineStartStyle;
      var styleEnd = LineEndStyle;

      // The extremes start inverted, so the first AddPoint sets all four bounds.
      var left = float.MaxValue;
      var top = float.MaxValue;
      var right = float.MinValue;
      var bottom = float.MinValue;

      void AddPoint(PointF p)
      {
        left = Math.Min(left, p.X);
        top = Math.Min(top, p.Y);
        right = Math.Max(right, p.X);
        bottom = Math.Max(bottom, p.Y);
      }

      foreach (var pt in points)
        AddPoint(pt);

      // Each ending other than None adds a square of half-side ext around its vertex. For example,
      // vertex (10,20) with ext 3 adds corners (7,17), (13,17), (13,23) and (7,23), so the ending
      // shape stays inside the box.
      var ext = MarkupGeometry.LineEndingSize(wid);
      if (styleStart != LineEndingStyle.None)
      {
        var p = points[0];
        AddPoint(new PointF(p.X - ext, p.Y - ext));
        AddPoint(new PointF(p.X + ext, p.Y - ext));
        AddPoint(new PointF(p.X + ext, p.Y + ext));
        AddPoint(new PointF(p.X - ext, p.Y + ext));
      }

      if (styleEnd != LineEndingStyle.None)
      {
        var p = points[points.Count - 1];
        AddPoint(new PointF(p.X - ext, p.Y - ext));
        AddPoint(new PointF(p.X + ext, p.Y - ext));
        AddPoint(new PointF(p.X + ext, p.Y + ext));
        AddPoint(new PointF(p.X - ext, p.Y + ext));
      }

      // The box then grows by half the stroke width on every side so the stroke edges are not
      // clipped. With wid 2, each side moves out by 1.
      ext = wid / 2;
      left -= ext;
      top -= ext;
      right += ext;
      bottom += ext;

      var rc = RectangleF.FromLTRB(left, top, right, bottom);
      // The annotation rectangle follows the vertices each time the appearance is rebuilt.
      SetPageRect(rc);

      //generate content of appearance

      var appearance = GetAppearanceXObject();
      if (appearance == null)
      {
        appearance = CreateBorderXObject();
        SetAppearanceXObject(appearance);
      }
      else
      {
        // A reused appearance is resized to the new box and cleared before drawing.
        appearance.Bounds = new RectangleF(0, 0, rc.Width, rc.Height);
        appearance.SetContent(null, false);
      }

      PointF[] pts = new PointF[points.Count];
      for(int i = 0; i < points.Count; i++)
      {
        var p = points[i];
        // Vertices are made box-local by subtracting left and top. With left 9 and top 19, vertex
        // (10,20) becomes (1,1).
        pts[i] = new PointF(p.X - left, p.Y - top);
      }

      // The fill color paints the interior of the line endings. Opacity is applied to it only when
      // it paints something.
      var clrInterior = FillColor;
      if (AnnotationColors.PaintsSomething(clrInterior))
        clrInterior = MarkupGeometry.ApplyOpacity(opacity, clrInterior);

      // DashInLineWidths converts the dash pattern relative to the line width.
      appearance.Graphics.DrawPdfLine(pts, wid, clr, MarkupGeometry.DashInLineWidths(LineDashPattern, wid), styleStart, styleEnd, clrInterior);
    }

    internal override void DrawOnPage(Page page, GcGraphics g, Matrix3x2 transform, Matrix3x2 otherTransform)
    {
      float opacity, wid;
      Color clr;
      if (!TryGetDrawParams(out opacity, out wid, out clr))
        return;
      // The vertices are read in PDF coordinates and converted to page space below. Unlike
      // UpdateAppearance, only an empty set is skipped here.
      var pts = GetVertices();
      if (pts == null || pts.Length == 0)
        return;

      var styleStart = LineStartStyle;
      var styleEnd = LineEndStyle;

      var clrInterior = FillColor;
      if (AnnotationColors.PaintsSomething(clrInterior))
        clrInterior = MarkupGeometry.ApplyOpacity(opacity, clrInterior);

      // The value from g.h() is kept and passed back to g.i after drawing. In between, g.i
      // receives the product of transform and that value.
      var oldmx = g.h();
      g.i(Matrix3x2.Multiply(transform, oldmx));

      MarkupGeometry.ToPageSpace(page, pts);

      g.DrawPdfLine(pts, wid, clr, MarkupGeometry.DashInLineWidths(LineDashPattern, wid), styleStart, styleEnd, clrInterior);
  
      g.i(oldmx);
    }

    /// <summary>
    /// Gets the line ending style to be used when drawing the line starting edge of the annotation.
    /// </summary>
    public LineEndingStyle LineStartStyle
    {
      get
      {
        return GetLineEnding(0);
      }
      set
      {
        // The appearance is rebuilt only when SetLineEnding reports a change. The end style uses
        // index 1 in the same way.
        if (SetLineEnding(0, value))
          UpdateAppearanceStream();
      }
    }

    /// <summary>
    /// Gets the line ending style to be used when drawing the line ending edge of the annotation.
    /// </summary>
    public LineEndingStyle LineEndStyle
    {
      get
      {
        return GetLineEnding(1);
      }
      set
      {
        if (SetLineEnding(1, value))
          UpdateAppearanceStream();
      }
    }


    public Color LineEndingsFillColor
    {
      // Alias for FillColor, so both names read and write the same IC entry.
      get { return FillColor; }
      set { FillColor = value; }
    }
  }
}
