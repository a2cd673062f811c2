/*
 * Public, editor-hidden definition of a table row or column, holding only its bounds behind a
 * plain property.
 */
using GrapeCity.Documents.Common;
using System.ComponentModel;

namespace GrapeCity.Documents.Pdf.Recognition.Model
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class TableVectorDef
  {
    private Quadrilateral _bounds;

    public Quadrilateral Bounds
    {
      get
      {
        return this._bounds;
      }
      set
      {
        this._bounds = value;
      }
    }
  }
}
