/*
 * Internal table cell whose public fields are set by recognition code. The cell is exposed
 * read-only through an explicit ITableCell implementation, and its Row, Col and spans are what
 * TableModel.FindCell uses to answer cell lookups.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf.Recognition.Model;

namespace GrapeCity.Documents.Fonts
{
  /// <summary>
  /// SpanRows and SpanCols count the rows and columns covered starting at Row and Col.
  /// </summary>
  internal class TableCell : ITableCell
  {
    public Quadrilateral Bounds;
    public string Text;
    public int Row;
    public int Col;
    public int SpanRows;
    public int SpanCols;

    Quadrilateral ITableCell.GetBounds()
    {
      return this.Bounds;
    }

    string ITableCell.Text
    {
      get
      {
        return this.Text;
      }
    }

    int ITableCell.Row
    {
      get
      {
        return this.Row;
      }
    }

    int ITableCell.Col
    {
      get
      {
        return this.Col;
      }
    }

    int ITableCell.SpanRows
    {
      get
      {
        return this.SpanRows;
      }
    }

    int ITableCell.SpanCols
    {
      get
      {
        return this.SpanCols;
      }
    }
  }
}
