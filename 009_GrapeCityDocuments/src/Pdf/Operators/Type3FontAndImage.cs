using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Fonts;
using System.Drawing;
using System.Numerics;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// BI operator
  /// </summary>
  public class InlineImage : OperatorBase, IImageOperator, IVisualOperator
  {
    internal readonly PdfInlineImage PdfImage;

    internal readonly ContentProcessor.GraphicsContext GraphicsState;

    internal readonly PageResources ResourceContext;

    internal InlineImage(PdfInlineImage image, ContentProcessor.GraphicsContext ep, PageResources bc)
    {
      PdfImage = image;
      GraphicsState = ep;
      ResourceContext = bc;
    }

    /// <inheritdoc />
    public Matrix3x2 Matrix => GraphicsState.an;

    /// <inheritdoc />
    public bool TryGetNonstrokeColor(out Color color)
    {
      return GraphicsState.d(out color);
    }

    /// <inheritdoc />
    public void GetBoundsEx(out Quadrilateral bounds)
    {
      // ContentProcessor.r is applied first and then the current matrix, mapping the unit square
      // that an image occupies onto the page.
      var imageMatrix = Matrix3x2.Multiply(ContentProcessor.r, GraphicsState.an);
      bounds = imageMatrix.Transform(new RectangleF(0, 0, 1, 1));
    }

    /// <inheritdoc />
    public RectangleF? GetBounds()
    {
      GetBoundsEx(out var bounds);
      // The quadrilateral is reduced to its enclosing rectangle, so rotated images report a larger
      // area.
      return bounds.ToRect();
    }

    /// <inheritdoc />
    public override string Name { get { return "BI EI"; } }

    /// <inheritdoc />
    public override string Desc { get { return "Draw inline image"; } }

    internal override void WriteInlineImage(ContentWriter wr)
    {
      PdfImage.WriteTo(wr);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      if (base.IsSame(other))
      {
        if (other is InlineImage u)
        {
          return PdfInlineImage.SameImage(PdfImage, u.PdfImage);
        }
      }
      return false;
    }

    PdfImageBase IImageOperator.Image => PdfImage;

    System.Numerics.Matrix3x2 IImageOperator.Matrix => Matrix;

    /// <summary>
    /// Transform uses a separate state field from Matrix, and GetImageContentStreamBounds relies on
    /// that difference.
    /// </summary>
    System.Numerics.Matrix3x2 IImageOperator.Transform => GraphicsState.StartMatrix;
  }

  /// <summary>
  /// Extension for <see cref="IImageOperator"/>.
  /// </summary>
  public static class IImageOperatorExt
  {
    /// <summary>
    /// Gets the bounding quadrilateral of <paramref name="op"/>.
    /// </summary>
    /// <param name="op">The <see cref="IImageOperator"/>.</param>
    /// <returns>The bounding quadrilateral of the image operator with origin at  pages's bounds.</returns>
    public static Quadrilateral GetImageBounds(this IImageOperator op)
    {
      // Same unit-square mapping as InlineImage.GetBoundsEx, but for any IImageOperator.
      var imageMatrix = Matrix3x2.Multiply(ContentProcessor.r, op.Matrix);
      return imageMatrix.Transform(new RectangleF(0, 0, 1, 1));
    }

    /// <summary>
    /// Gets the bounding quadrilateral of the content area, occupied by <paramref name="op"/>.
    /// </summary>
    /// <param name="op">The <see cref="IImageOperator"/>.</param>
    /// <returns>The content bounding quadrilateral of the image operator.</returns>
    public static Quadrilateral GetImageContentStreamBounds(this IImageOperator op)
    {
      // Uses op.Transform in place of op.Matrix, so the result is measured in the content stream's
      // space rather than the page's.
      var imageMatrix = Matrix3x2.Multiply(ContentProcessor.r, op.Transform);
      return imageMatrix.Transform(new RectangleF(0, 0, 1, 1));
    }
  }
}
