/*
 * Draws a closed polygon annotation, either into its appearance stream or straight onto a page.
 * UpdateAppearance checks visibility, builds a bounding box from the vertices, and widens it by
 * the reach of the border effect. It then stores the box as the page rectangle and redraws the
 * appearance with offsets that shift the vertices to box-local coordinates. DrawOnPage converts
 * the PDF-space vertices to page space and draws with zero offsets. The BorderEffect wrapper is
 * created on first use and cached.
 */
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System;
using System.Drawing;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.ColorSpaces;

namespace GrapeCity.Documents.Pdf.Annotations
{
  public class PolygonAnnotation : PolygonAnnotationBase
  {
    internal PolygonAnnotation(IPdfDict dict):base(dict)
    {
    }

    public PolygonAnnotation():
      base(PdfName.Std.Polygon)
    {
    }

    private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
    {
      return new PolygonAnnotation(null);
    }

    internal override void UpdateAppearance()
    {
      float opacity, wid;
      Color clr;
      // Nothing is redrawn when opacity is near zero, the width is not positive, or the color
      // paints nothing.
      if (!TryGetDrawParams(out opacity, out wid, out clr))
        return;
      var points = Points;
      // Fewer than two vertices leaves the appearance unchanged.
      if (points == null ||points.Count <= 1)
        return;
      var minx = float.MaxValue;
      var miny = float.MaxValue;
      var maxx = float.MinValue;
      var maxy = float.MinValue;
      foreach(var pt in points)
      {
        minx = Math.Min(minx, pt.X);
        miny = Math.Min(miny, pt.Y);
        maxx = Math.Max(maxx, pt.X);
        maxy = Math.Max(maxy, pt.Y);
      }
      // The box grows on all four sides by the border effect's reach for this width, not by half
      // the width. With reach 2, vertices spanning x 10..50 give a box from 8 to 52.
      var be = BorderEffect.GetReach(wid, BorderEffect);
      minx -= be;
      miny -= be;
      maxx += be;
      maxy += be;
      var rc = RectangleF.FromLTRB(minx, miny, maxx, maxy);
      // The annotation rectangle follows the vertices and the border reach.
      SetPageRect(rc);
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
      //draw appearance
      var clrInterior = FillColor;
      if (AnnotationColors.PaintsSomething(clrInterior))
        clrInterior = MarkupGeometry.ApplyOpacity(opacity, clrInterior);
      // The vertices are not copied. The -minx and -miny offsets shift them into the appearance's
      // local space while drawing.
      GcGraphicsExt.DrawPolygon(appearance.Graphics, points, -minx, -miny, clr, clrInterior, wid, LineDashPattern, BorderEffect);
    }

    internal override void DrawOnPage(Page page, GcGraphics g, Matrix3x2 transform, Matrix3x2 otherTransform)
    {
      float opacity, wid;
      Color clr;
      if (!TryGetDrawParams(out opacity, out wid, out clr))
        return;
      var pts = GetVertices();
      if (pts == null || pts.Length == 0)
        return;

      var clrInterior = FillColor;
      if (AnnotationColors.PaintsSomething(clrInterior))
        clrInterior = MarkupGeometry.ApplyOpacity(opacity, clrInterior);

      var oldmx = g.h();
      g.i(Matrix3x2.Multiply(transform, oldmx));

      MarkupGeometry.ToPageSpace(page, pts);

      // The offsets are zero because ToPageSpace has already placed the points.
      GcGraphicsExt.DrawPolygon(g, pts, 0, 0, clr, clrInterior, wid, LineDashPattern, BorderEffect);
  
      g.i(oldmx);
    }

    /// <summary>
    /// Gets the part of the interactive user interface defined by border effect dictionary that describes the visual effect to be used when drawing the annotation's border.
    /// </summary>
    public BorderEffect BorderEffect
    {
      get
      {
        // Created once per wrapper and cached, so later calls return the same instance.
        if (m_BorderEffect == null)
          m_BorderEffect = new BorderEffect(this, null);

        return m_BorderEffect;
      }
    }
    BorderEffect m_BorderEffect;
  }
}
