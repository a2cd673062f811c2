/*
 * Public, editor-hidden definition of a whole table: its bounds plus lists of column, row and cell
 * definitions. The lists start empty and are exposed as public fields.
 */
using GrapeCity.Documents.Common;
using System.Collections.Generic;
using System.ComponentModel;

namespace GrapeCity.Documents.Pdf.Recognition.Model
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class TableDef
  {
    private Quadrilateral _bounds;
    public List<TableVectorDef> Cols = new List<TableVectorDef>();
    public List<TableVectorDef> Rows = new List<TableVectorDef>();
    public List<TableCellDef> Cells = new List<TableCellDef>();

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
