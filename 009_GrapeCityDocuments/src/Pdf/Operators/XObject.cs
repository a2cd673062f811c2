/*
 * Models operators that paint named page resources: sh for a shading, and Do for an XObject, with
 * DoFormXObject covering form XObjects. Each operator writes only its resource name as the
 * operand, and IsSame compares names after the base check. DoXObject keeps the graphics context
 * and page resources, and exposes the context's an member as Matrix. DoFormXObject combines the
 * form's own matrix with Matrix to map the form's Bounds into a quadrilateral, while DrawShading
 * reports no bounds at all.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Fonts;
using System.Drawing;
using System.Numerics;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// Sh operator
  /// </summary>
  public class DrawShading : OperatorBase, IVisualOperator
  {
    /// <summary>
    /// Gets color shading dictionary name.
    /// </summary>
    public readonly PdfName ShadingName;

    /// <summary>
    /// Kept next to the name, but neither writing nor comparison reads it.
    /// </summary>
    internal readonly PdfShading ShadingResource;

    internal DrawShading(PdfName name, PdfShading shading)
    {
      ShadingName = name;
      ShadingResource = shading;
    }

    /// <inheritdoc />
    public RectangleF? GetBounds() { return null; }

    /// <inheritdoc />
    public override string Name { get { return "sh"; } }

    /// <inheritdoc />
    public override string Desc { get { return string.Format("Draw shading [{0}]", ShadingName); } }

    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteName(ShadingName);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      // Compares only the names, so two sh operators naming the same resource match regardless of
      // ShadingResource.
      if (base.IsSame(other))
        if (other is DrawShading ds)
          return ShadingName == ds.ShadingName;
      return false;
    }
  }

  /// <summary>
  /// Base operator for drawing XObject
  /// </summary>
  public abstract class DoXObject : OperatorBase, IVisualOperator
  {
    /// <summary>
    /// Gets XObject name.
    /// </summary>
    public PdfName XObjectName;

    internal readonly ContentProcessor.GraphicsContext GraphicsState;

    internal readonly PageResources ResourceContext;

    internal DoXObject(PdfName name, ContentProcessor.GraphicsContext ep, PageResources ii)
    {
      XObjectName = name;
      GraphicsState = ep;
      ResourceContext = ii;
    }

    /// <inheritdoc />
    public bool TryGetNonstrokeColor(out Color color)
    {
      // Delegates to the context's d method.
      return GraphicsState.d(out color);
    }

    /// <inheritdoc />
    public Matrix3x2 Matrix => GraphicsState.an;

    /// <inheritdoc />
    public RectangleF? GetBounds()
    {
      GetBoundsEx(out var bounds);
      // Flattens the quadrilateral produced by the derived GetBoundsEx into a rectangle.
      return bounds.ToRect();
    }

    /// <summary>
    /// Gets the bounding quadrilateral of the drawn XObject.
    /// </summary>
    /// <param name="bounds">The bounding quadrilateral.</param>
    public abstract void GetBoundsEx(out Quadrilateral bounds);

    /// <inheritdoc />
    public override string Name { get { return @"Do"; } }

    /// <inheritdoc />
    public override string Desc { get { return string.Format("Draw XObject [{0}]", XObjectName); } }

    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteName(XObjectName);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      if (base.IsSame(other))
        if (other is DoXObject dx)
        {
          // Only the name counts; DoFormXObject adds no comparison of its form or operator list.
          return XObjectName == dx.XObjectName;
        }

      return false;
    }
  }

  /// <summary>
  /// Draw FormXObject operator
  /// </summary>
  public class DoFormXObject : DoXObject
  {
    /// <summary>
    /// Gets the FormXObject.
    /// </summary>
    public FormXObject FormXObject;

    /// <summary>
    /// Gets the list of PDF operators.
    /// </summary>
    public OperatorList Operators = new OperatorList();

    internal DoFormXObject(PdfName name, ContentProcessor.GraphicsContext ep, PageResources ii, FormXObject fo) : base(name, ep, ii)
    {
      FormXObject = fo;
    }

    /// <inheritdoc />
    public override void GetBoundsEx(out Quadrilateral bounds)
    {
      // With System.Numerics row vectors, Multiply(a, b) applies a first, so the form matrix is
      // applied before the operator's Matrix.
      var formXObjectMatrix = Matrix3x2.Multiply(FormXObject.Matrix, Matrix);
      bounds = formXObjectMatrix.Transform(FormXObject.Bounds);
    }

    /// <inheritdoc />
    public override string Desc
    {
      get
      {
        string s = string.Format("Draw FormXObject [{0}]", XObjectName);
        if (FormXObject != null)
        {
          s += string.Format(" PDF ID: [{0}]", FormXObject.ObjID);
          // Flags c and d append "Isolated" and "Knockout" with no separator, and "None" is
          // appended when neither is set. The member b is added after a space when it is non-null.
          var tg = FormXObject.bq_;
          if (tg != null)
          {
            s += " Group: ";
            bool iw = tg.c, gm = tg.d;
            if (!iw && !gm)
            {
              s += "None";
            }
            else
            {
              if (iw)
              {
                s += "Isolated";
              }
              if (gm)
              {
                s += "Knockout";
              }
            }
            var ts = tg.b;
            if (ts != null)
            {
              s += string.Format(" {0}", ts);
            }
          }
        }
        return s;
      }
    }
  }
}
