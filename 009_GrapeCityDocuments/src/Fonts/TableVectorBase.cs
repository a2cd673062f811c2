/*
 * Shared storage for table rows and columns. Bounds and LengthValue are written directly and read
 * only through the explicit ITableVector members.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf.Recognition.Model;

namespace GrapeCity.Documents.Fonts
{
  internal abstract class TableVectorBase : ITableVector
  {
    public Quadrilateral Bounds;
    public float LengthValue;

    Quadrilateral ITableVector.GetBounds()
    {
      return this.Bounds;
    }

    float ITableVector.Length
    {
      get
      {
        return this.LengthValue;
      }
    }
  }
}
