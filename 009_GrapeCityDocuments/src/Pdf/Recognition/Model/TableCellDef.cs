/*
 * Public, editor-hidden definition of a table cell: its bounds, grid position, and number of rows
 * and columns spanned. Each value is held in a private field behind a plain get/set property with
 * no validation, so any value, including zero or negative spans, is stored as given.
 */
using GrapeCity.Documents.Common;
using System.ComponentModel;

namespace GrapeCity.Documents.Pdf.Recognition.Model
{
  [EditorBrowsable(EditorBrowsableState.Never)]
  public class TableCellDef
  {
    private Quadrilateral _bounds;
    private int _row;
    private int _col;
    private int _spanRows;
    private int _spanCols;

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

    public int Row
    {
      get
      {
        return this._row;
      }
      set
      {
        this._row = value;
      }
    }

    public int Col
    {
      get
      {
        return this._col;
      }
      set
      {
        this._col = value;
      }
    }

    public int SpanRows
    {
      get
      {
        return this._spanRows;
      }
      set
      {
        this._spanRows = value;
      }
    }

    public int SpanCols
    {
      get
      {
        return this._spanCols;
      }
      set
      {
        this._spanCols = value;
      }
    }
  }
}
