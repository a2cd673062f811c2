/*
 * Shared base for polygon and polyline annotations. The vertices are stored under the Vertices
 * key. Bit 32 of m_PdfFlags records whether they are held in top-left page coordinates, and every
 * read, write and conversion of the vertices passes that bit. Points uses page coordinates and
 * PdfPoints uses PDF coordinates; both setters update the flag and rebuild the appearance.
 * TryGetDrawParams is the common check both subclasses run before drawing, and FillColor keeps the
 * interior color under IC with transparent as its default.
 */
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.ColorSpaces;

namespace GrapeCity.Documents.Pdf.Annotations
{
  public abstract class PolygonAnnotationBase : MarkupAnnotation
  {
    /// <summary>
    /// Default used when reading or writing IC, so an annotation without IC reads as transparent.
    /// </summary>
    internal static readonly Color TransparentColor = Color.Transparent;
    internal PolygonAnnotationBase(IPdfDict dict) : base(dict)
    {
    }

    private protected PolygonAnnotationBase(PdfName subType):base(subType)
    {
      k(Color.Black);
      // The Border array 0 0 2 means zero corner radii and a border width of 2. New annotations
      // also start with top-left vertex storage.
      m_PdfObject.Set(PdfName.Std.Border, new PdfArray(new IPdfObject[] { PdfNumber.Std.V0, PdfNumber.Std.V0, PdfNumber.Std.V2 }));
      UsesTopLeftPoints = true;
    }

    /// <summary>
    /// The flag bit that marks vertices stored in top-left page coordinates. c_flgMax equals it,
    /// the highest flag bit defined here.
    /// </summary>
    private protected const int c_flgTopLeftPoints = 32;
    private protected const int c_flgMax = c_flgTopLeftPoints;

    internal bool UsesTopLeftPoints
    {
      get
      {
        return PolygonMath.HasAll(m_PdfFlags, c_flgTopLeftPoints);
      }
      set
      {
        PolygonMath.SetBits(ref m_PdfFlags, c_flgTopLeftPoints, value);
      }
    }

    private protected override void SaveVertexFlags()
    {
      base.SaveVertexFlags();
      // After the base step, the Vertices entry is converted according to the flag and Page. The
      // flags are passed by ref, so the flag bit may change here.
      IPdfDictExt.ConvertPagePoints(m_PdfObject, PdfName.Std.Vertices, ref m_PdfFlags, c_flgTopLeftPoints, Page);
    }

    private protected override void CopyPropertiesFrom(PdfWrapperBase created, MergeDocumentsData data)
    {
      base.CopyPropertiesFrom(created, data);
      var other = created as PolygonAnnotationBase;
      if (other != null)
      {
        // The flag is copied only when the other wrapper is also a PolygonAnnotationBase, so
        // merged vertices are read with the same coordinate convention.
        UsesTopLeftPoints = other.UsesTopLeftPoints;
      }
    }

    private protected PointF[] GetVertices()
    {
      // Returns the vertices in PDF coordinates, using the flag and Page to undo any top-left
      // storage.
      return IPdfDictExt.GetPdfPoints(m_PdfObject, PdfName.Std.Vertices, m_PdfFlags, c_flgTopLeftPoints, Page);
    }

    private protected bool TryGetDrawParams(out float opacity, out float wid, out Color clrB)
    {
      // The outputs are preset so they are assigned even on an early false return.
      wid = 0;
      clrB = new Color();

      opacity = Opacity;
      // The checks run in order: near-zero opacity, then a width of 0 or less, then a color that
      // paints nothing. Each returns false, so a width of 0 draws nothing. Only when all pass does
      // the border color get the opacity applied.
      if (QuadGeometry.AreClose(opacity, 0))
        return false;

      wid = LineWidth;
      if (wid <= 0)
        return false;

      clrB = Color;
      if (!AnnotationColors.PaintsSomething(clrB))
        return false;

      clrB = MarkupGeometry.ApplyOpacity(opacity, clrB);
      return true;

    }
    public Color FillColor
    {
      get
      {
        return m_PdfObject.GetColor(PdfName.Std.IC, TransparentColor);
      }
      set
      {
        // Assigning the current color returns early and does not rebuild the appearance.
        if (FillColor == value)
          return;
        m_PdfObject.SetColor(PdfName.Std.IC, value, TransparentColor);
        UpdateAppearanceStream();
      }
    }

    public IReadOnlyList<PointF> Points
    {
      get
      {
        // Reads the Vertices entry in page coordinates. The stored flag tells whether a conversion
        // is needed.
        return IPdfDictExt.GetPagePoints(m_PdfObject, PdfName.Std.Vertices, m_PdfFlags, c_flgTopLeftPoints, Page);
      }
      set
      {
        // The flags are passed by ref, so writing the points also records which coordinate form
        // was stored. The appearance is rebuilt afterwards.
        IPdfDictExt.SetPagePoints(m_PdfObject, PdfName.Std.Vertices, value, ref m_PdfFlags, c_flgTopLeftPoints);
        UpdateAppearanceStream();
      }
    }

    public IReadOnlyList<PointF> PdfPoints
    {
      get
      {
        return GetVertices();
      }
      set
      {
        // Same as the Points setter, but the input is in PDF coordinates.
        IPdfDictExt.SetPdfPoints(m_PdfObject, PdfName.Std.Vertices, value, ref m_PdfFlags, c_flgTopLeftPoints);
        UpdateAppearanceStream();
      }
    }

    /// <summary>
    /// Line thickness, measured in units of default user space.
    /// A value of 0 specifies a thin line.
    /// </summary>
    public float LineWidth
    {
      get { return m_Border.Width; }
      set { m_Border.Width = value; }
    }

    /// <summary>
    /// Dash pattern used to draw the annotation's border.
    /// </summary>
    public float[] LineDashPattern
    {
      get { return m_Border.DashPattern; }
      set
      {
        m_Border.DashPattern = value;
        // The border style follows the pattern: Solid when it is null or empty, Dashed otherwise.
        m_Border.Style = (value == null || value.Length == 0) ? BorderStyle.Solid : BorderStyle.Dashed;
      }
    }


  }
}
