/*
 * Gives a table row the ITableRow interface over TableVectorBase's bounds and length.
 */
using GrapeCity.Documents.Pdf.Recognition.Model;

namespace GrapeCity.Documents.Fonts
{
  internal class TableRow : TableVectorBase, ITableRow, ITableVector
  {
  }
}
